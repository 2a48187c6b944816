/*
 * Plain holder for one team member's details: instance ID, operational mode, failure reason,
 * interface description, name, and transmit and receive link speeds. NetworkTeam fills all of
 * these from its member records. Strings start as "" and Port as null.
 */
namespace VelteTec
{
    using VelteDor;
    public class NetworkTeamMember
    {
        private string _InstanceID = "";
        #region attributes
        private OperationalModeType _OperationalMode;
        private FailureReasonType _FailureReason;
        private string _InterfaceDescription = "";
        private string _MemberName = "";
        private ulong _TransmitLinkSpeed;
        private ulong _ReceiveLinkSpeed;
        /// <summary>
        /// NetworkTeam never assigns this, so it stays null unless other code sets it.
        /// </summary>
        private NetworkPort _Port = null;
        #endregion
        public string InstanceID { get => _InstanceID; set => _InstanceID = value; }
        public OperationalModeType OperationalMode { get => _OperationalMode; set => _OperationalMode = value; }
        public FailureReasonType FailureReason { get => _FailureReason; set => _FailureReason = value; }
        public string InterfaceDescription { get => _InterfaceDescription; set => _InterfaceDescription = value; }
        public string MemberName { get => _MemberName; set => _MemberName = value; }
        public ulong TransmitLinkSpeed { get => _TransmitLinkSpeed; set => _TransmitLinkSpeed = value; }
        public ulong ReceiveLinkSpeed { get => _ReceiveLinkSpeed; set => _ReceiveLinkSpeed = value; }
        public NetworkPort Port { get => _Port; set => _Port = value; }
    }
}
