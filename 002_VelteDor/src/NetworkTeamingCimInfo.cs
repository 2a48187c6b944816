/*
 * Declares integer enums for network team status, role, teaming mode, load balancing, link state,
 * adapter state and operational mode, so that raw numeric properties can be cast to named values.
 */
using System.Linq;
using System.Management;
using WDSoftwareServicesLib;

namespace VelteDor
{
    #region enum types from LanteLio for hardware monitor

    /// <summary>
    /// Values are explicit and skip 2 and 8, so casting either of those numbers produces an unnamed
    /// FailureReasonType that prints as a bare number.
    /// </summary>
    public enum FailureReasonType : int
    {
        NoFailure = 0,
        AdministrativeDecision = 1,
        PhysicalMediaDisconnected = 3,
        WaitingForStableConnectivity = 4,
        LacpNegotiationIssue = 5,
        NicNotPresent = 6,
        UnknownFailure = 7,
        VirtualSwitchLacksExternalConnectivity = 9
    }

    public enum TeamRoleType : int
    {
        None = 0,
        Member = 1,
        Team = 2
    }

    public enum TeamStatusType : int
    {
        Up = 0,
        Down = 1,
        Degraded = 2
    }

    public enum TeamingModeType : int
    {
        Static = 0,
        SwitchIndependent = 1,
        Lacp = 2
    }

    /// <summary>
    /// There is no member for 3; HyperVPort is 4 and Dynamic is 5.
    /// </summary>
    public enum TeamLoadBalancingAlgorithmType : int
    {
        TransportPorts = 0,
        IPAddresses = 1,
        MacAddresses = 2,
        HyperVPort = 4,
        Dynamic = 5
    }

    /// <summary>
    /// Starts at 1, not 0, so a default-initialised LinkStatusType holds an unnamed zero value.
    /// </summary>
    public enum LinkStatusType : int
    {
        Up = 1,
        Down = 2,
        Testing = 3,
        Unknown = 4,
        Dormant = 5,
        NotPresent = 6,
        LowerLayerDown = 7
    }

    public enum StateType : int
    {
        Unknown = 0,
        Present = 1,
        Started = 2,
        Disabled = 3
    }

    public enum OperationalModeType : int
    {
        Active = 0,
        Standby = 1,
        Failed = 2
    }

    #endregion
}
