/*
 * Builds the dashboard's alert from three sources: a new id, another Alert, or the CIM alert
 * element (directly or wrapped from a ManagementObject). Each copy takes its own Data array, so an
 * alert never shares bytes with the object it came from.
 */
using System;
using System.Management;
using VelteDor;

namespace VelteTec
{
    /// <summary>
    /// One alert as the dashboard shows it, copied from the alert element; the enums are the
    /// translation layer's own, with the same values as the element's.
    /// </summary>
    public class Alert
    {
        public string AlertId { get; set; }
        public string Caption { get; set; }
        public string Message { get; set; }
        public string Source { get; set; }
        public AlertSeverityType Severity { get; set; }
        public ushort CategoryNumber { get; set; }
        public byte[] Data { get; set; }
        public AlertEmailNotificationType EmailNotificationState { get; set; }
        public AlertResolutionType ResolutionState { get; set; }
        public string MachineName { get; set; }
        public DateTime TimeGenerated { get; set; }

        /// <summary>
        /// A new alert to raise; ResolutionState is Unknown so RaiseAlert leaves it to the provider.
        /// </summary>
        public Alert(string id)
        {
            AlertId = id;
            ResolutionState = AlertResolutionType.Unknown;
        }

        /// <summary>
        /// Strings and value fields are shared as they are, which is harmless because they cannot
        /// change; only Data needs its own copy.
        /// </summary>
        public Alert(Alert alert)
        {
            AlertId = alert.AlertId;
            Caption = alert.Caption;
            Message = alert.Message;
            Source = alert.Source;
            Severity = alert.Severity;
            CategoryNumber = alert.CategoryNumber;
            // The clone gives this alert its own array, so writing into one alert's Data never
            // changes the other's; a null Data stays null.
            Data = (alert.Data == null) ? null : (byte[])alert.Data.Clone();
            EmailNotificationState = alert.EmailNotificationState;
            ResolutionState = alert.ResolutionState;
            MachineName = alert.MachineName;
            TimeGenerated = alert.TimeGenerated;
        }

        /// <summary>
        /// Wraps the management object in AlertCimElement and reuses the element constructor, so
        /// both paths fill the fields in one way.
        /// </summary>
        public Alert(ManagementObject mo) : this(new AlertCimElement(mo))
        {
        }

        public Alert(AlertCimElement alert)
        {
            AlertId = alert.AlertID;
            Caption = alert.Caption;
            Message = alert.Message;
            Source = alert.Source;
            // These enum casts keep the numeric value as it is; the language does not check it, so
            // a number with no named member passes through unchanged.
            Severity = (AlertSeverityType)alert.Severity;
            CategoryNumber = alert.CategoryNumber;
            Data = (alert.Data == null) ? null : (byte[])alert.Data.Clone();
            EmailNotificationState = (AlertEmailNotificationType)alert.EmailNotificationState;
            ResolutionState = (AlertResolutionType)alert.ResolutionState;
            MachineName = alert.MachineName;
            TimeGenerated = alert.TimeGenerated;
        }
    }
}
