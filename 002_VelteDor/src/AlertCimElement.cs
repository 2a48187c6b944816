/*
 * Holds one alert record read from a WMI management object and sends state changes for it back
 * through NORVENOR_Alert. The ManagementObject constructor passes the object to the CimElement
 * base, which calls Load to copy each named property into the public fields. The copy constructor
 * instead duplicates another instance field by field. AlertID is the primary key that
 * CimElementList uses for its dictionary, and the two setters pass it to the WMI methods. Dump
 * renders the fields as text for logging.
 */
using System;
using System.Management;
namespace VelteDor
{
    public class AlertCimElement : CimElement
    {
        public string AlertID;
        public string Caption;
        public UInt16 CategoryNumber;
        public byte[] Data;
        public string MachineName;
        public string Message;
        public AlertResolutionType ResolutionState;
        public AlertSeverityType Severity;
        public string Source;
        public DateTime TimeGenerated;
        public DateTime TimeResolved;
        public AlertEmailNotificationType EmailNotificationState;


        /// <summary>
        /// Values are the raw numbers read from the ResolutionState property; Unknown (99) is also
        /// used as the failure return value of NORVENOR_Alert.RaiseAlert and RemoveAlert.
        /// </summary>
        public enum AlertResolutionType : int
        {
            Unknown = 99,
            Unresolved = 0,
            Ignored = 1,
            Deleted = 2
        }

        public enum AlertSeverityType : int
        {
            Unspecified = 0,
            Error = 1,
            Warning = 2,
            Info = 3
        }

        public enum AlertEmailNotificationType : int
        {
            NotRequired = 0,
            RequiredPending = 1,
            RequiredSent = 2
        }

        public AlertCimElement() : base() { }
        public AlertCimElement(ManagementObject mo) : base(mo) { }
        /// <summary>
        /// Data gets its own array, so changing bytes in the copy does not affect the source; the
        /// other fields are strings, enums and DateTime values, assigned as they are. Object is not
        /// copied: the parameterless base constructor runs, so it stays null.
        /// </summary>
        public AlertCimElement(AlertCimElement alert)
        {
            this.AlertID = alert.AlertID;
            this.Caption = alert.Caption;
            this.CategoryNumber = alert.CategoryNumber;
            if (alert.Data != null)
            {
                this.Data = new byte[alert.Data.Length];
                System.Array.Copy(alert.Data, this.Data, alert.Data.Length);
            }
            else
            {
                this.Data = null;
            }
            this.MachineName = alert.MachineName;
            this.Message = alert.Message;
            this.ResolutionState = alert.ResolutionState;
            this.Severity = alert.Severity;
            this.Source = alert.Source;
            this.TimeGenerated = alert.TimeGenerated;
            this.TimeResolved = alert.TimeResolved;
            this.EmailNotificationState = alert.EmailNotificationState;


        }

        public override object GetPrimaryKey()
        {
            return this.AlertID;
        }

        /// <summary>
        /// Each field is read in order inside one try, so if a read throws, fields before it keep
        /// their new values, later ones keep what they held before, and the error is only logged.
        /// </summary>
        public override void Load(ManagementObject mo)
        {
            try
            {
                this.AlertID = Base.GetStringVal(mo, "AlertID");
                this.Caption = Base.GetStringVal(mo, "Caption");
                this.CategoryNumber = Base.GetUInt16Val(mo, "CategoryNumber");
                this.Data = Base.GetByteArrayVal(mo, "Data");
                this.MachineName = Base.GetStringVal(mo, "MachineName");
                this.Message = Base.GetStringVal(mo, "Message");
                // The UInt16 is cast without a range check; a number the enum does not name, such
                // as 7, is kept and prints as 7.
                this.ResolutionState = (AlertResolutionType)Base.GetUInt16Val(mo, "ResolutionState");
                this.Severity = (AlertSeverityType)Base.GetUInt16Val(mo, "Severity");
                this.Source = Base.GetStringVal(mo, "Source");
                this.TimeGenerated = Base.GetDateTimeVal(mo, "TimeGenerated");
                this.TimeResolved = Base.GetDateTimeVal(mo, "TimeResolved");
                this.EmailNotificationState = (AlertEmailNotificationType)Base.GetUInt16Val(mo, "EmailNotificationState");
            }
            catch (Exception e)
            {
                WDSoftwareServicesLib.Log.Except("AlertCimElement.Load() exception: {0}", e.Message);
            }
        }

        /// <summary>
        /// Changes the state on the WMI side only; this instance's ResolutionState field is not
        /// updated, so a reload is needed to see it here. Returns true only when the provider
        /// reports ERROR_SUCCESS.
        /// </summary>
        public bool SetResolutionState(AlertResolutionType resolutionState)
        {
            return NORVENOR_Alert.SetResolutionState(this.AlertID, resolutionState);
        }

        public bool SetEmailNotificationState(AlertEmailNotificationType state)
        {
            return NORVENOR_Alert.SetEmailNotificationState(this.AlertID, state);
        }
        /// <summary>
        /// Data and Object are left out; enum fields print by name, e.g. Severity 2 prints as
        /// Warning, and the trailing blank line keeps dumps of a whole list separated.
        /// </summary>
        public override string Dump()
        {
            string s = String.Format("AlertID : {0}", this.AlertID) + Environment.NewLine;
            s += String.Format("Caption : {0}", this.Caption) + Environment.NewLine;
            s += String.Format("CategoryNumber : {0}", this.CategoryNumber) + Environment.NewLine;
            s += String.Format("EmailNotificationState : {0}", this.EmailNotificationState) + Environment.NewLine;
            s += String.Format("MachineName : {0}", this.MachineName) + Environment.NewLine;
            s += String.Format("Message : {0}", this.Message) + Environment.NewLine;
            s += String.Format("ResolutionState : {0}", this.ResolutionState) + Environment.NewLine;
            s += String.Format("Severity : {0}", this.Severity) + Environment.NewLine;
            s += String.Format("Source : {0}", this.Source) + Environment.NewLine;
            s += String.Format("TimeGenerated : {0}", this.TimeGenerated) + Environment.NewLine;
            s += String.Format("TimeResolved : {0}", this.TimeResolved) + Environment.NewLine;
            s += Environment.NewLine;
            return s;
        }
    }
}
