/*
 * Wraps a network port that is a team and fills in team details at construction. The port-based
 * constructor takes the port's name as the team name, then looks up a team record with that same
 * name in the collection returned by MSFT_NetLbfoTeam.GetInstance(). It copies mode, status, load
 * balancing algorithm and instance ID from that record, and builds one NetworkTeamMember per
 * member record whose Team equals the name. The copy constructor and Clone give a separate team
 * whose member list holds the same member objects as the source.
 */
using System;
using System.Collections.Generic;
using VelteDor;
using WDSoftwareServicesLib;
namespace VelteTec
{
    public class NetworkTeam : NetworkPort
    {
        private string _TeamName = "";
        private string _InstanceID = "";
        public string TeamName
        {
            get
            {
                return _TeamName;
            }
            set
            {
                _TeamName = value;
            }
        }
        public string InstanceID
        {
            get
            {
                return _InstanceID;
            }
            set
            {
                _InstanceID = value;
            }
        }
        #region attributes
        private TeamingModeType _TeammingMode;
        private TeamStatusType _TeamStatus;
        private TeamLoadBalancingAlgorithmType _TeamLBA;
        #endregion
        public TeamingModeType TeammingMode { get => _TeammingMode; set => _TeammingMode = value; }
        public TeamStatusType TeamStatus { get => _TeamStatus; set => _TeamStatus = value; }
        public TeamLoadBalancingAlgorithmType TeamLBA { get => _TeamLBA; set => _TeamLBA = value; }
        public List<NetworkTeamMember> Members = new List<NetworkTeamMember>();
        /// <summary>
        /// TeamName must be set from port.Name before AddTeamMemberInfo runs, because every team
        /// and member match inside it compares against TeamName.
        /// </summary>
        public NetworkTeam(NetworkPortCimElement port)
            : base(port)
        {
            TeamName = port.Name;
            TeamRole = TeamRoleType.Team;
            AddTeamMemberInfo();
        }

        /// <summary>
        /// Copies the team fields and the member list (the same member objects in a new list).
        /// </summary>
        public NetworkTeam(NetworkTeam nt) : base(nt) {
            Members = new List<NetworkTeamMember>(nt.Members);
            _TeamName = nt._TeamName;
            _InstanceID = nt._InstanceID;
            _TeammingMode = nt._TeammingMode;
            _TeamStatus = nt._TeamStatus;
            _TeamLBA = nt._TeamLBA;
        }

        /// <summary>
        /// Returned as a NetworkPort, but the object is a full NetworkTeam, so callers can cast it
        /// back.
        /// </summary>
        public override NetworkPort Clone() {
            return new NetworkTeam(this);
        }

        /// <summary>
        /// If no team record matches the name, the mode, status and algorithm keep their defaults,
        /// InstanceID stays "" and Members stays empty. Any SystemException, such as a failed cast,
        /// is logged and swallowed, and members added before it stay in the list.
        /// </summary>
        private void AddTeamMemberInfo()
        {
            try
            {
                MSFT_NetLbfoTeam mntlbfoTeam = MSFT_NetLbfoTeam.GetInstance();

                foreach (var keyValuePair in mntlbfoTeam)
                {
                    NetLbfoTeamCimElement teamCimElement = (NetLbfoTeamCimElement)keyValuePair.Value;
                    // The comparison is ordinal and case-sensitive, so "Team1" does not match
                    // "team1".
                    if (TeamName != teamCimElement.Name)
                    {
                        continue;
                    }
                    TeammingMode = teamCimElement.TeamingMode;
                    TeamStatus = teamCimElement.Status;
                    TeamLBA = teamCimElement.LoadBalancingAlgorithm;
                    InstanceID = teamCimElement.InstanceID;
                    // The member collection is fetched only after a team has matched, so no member
                    // lookup happens when the name is unknown.
                    MSFT_NetLbfoTeamMember mntlbfoTeamMember = MSFT_NetLbfoTeamMember.GetInstance();

                    foreach (var keyValuePair2 in mntlbfoTeamMember)
                    {
                        NetLbfoTeamMemberCimElement teamMember = (NetLbfoTeamMemberCimElement)keyValuePair2.Value;
                        if (TeamName != teamMember.Team)
                        {
                            continue;
                        }
                        NetworkTeamMember member = new NetworkTeamMember();
                        // The member is added to the list before its fields are filled, so any
                        // later change to this object also shows up through Members.
                        Members.Add(member);
                        member.InstanceID = teamMember.InstanceID;
                        member.OperationalMode = teamMember.OperationalMode;
                        member.FailureReason = teamMember.FailureReason;
                        member.InterfaceDescription = teamMember.InterfaceDescription;
                        member.MemberName = teamMember.Name;
                        member.TransmitLinkSpeed = teamMember.TransmitLinkSpeed;
                        member.ReceiveLinkSpeed = teamMember.ReceiveLinkSpeed;
                    }
                    // Only the first team record whose name matches is used; later records with
                    // the same name are never read.
                    break;
                }


            }
            catch (SystemException ex)
            {
                Log.Except(ex.Message);
            }
            
        }

        
    }
}
