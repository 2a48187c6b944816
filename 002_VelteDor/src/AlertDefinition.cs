/*
 * Maps alert IDs to the severity and e-mail setting to use when an alert is raised, loaded from an
 * XML file whose path is read from the registry. GetInstance caches the deserialized
 * AlertDefinitionList in a static field, MakeFromFile reads the file, and MakeFromString runs
 * XmlSerializer on its text. NORVENOR_Alert calls GetDefinition before raising or removing an
 * alert.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using WDSoftwareServicesLib;

namespace VelteDor
{
    public class AlertDefinition
    {
        [XmlElement("AlertID")]
        public string AlertID { get; set; }

        [XmlElement("Severity")]
        public AlertCimElement.AlertSeverityType Severity { get; set; }

        [XmlElement("SendEmail")]
        public AlertCimElement.AlertEmailNotificationType SendEmail { get; set; }

        /// <summary>
        /// These defaults stand when an XML entry omits Severity or SendEmail; when present,
        /// XmlSerializer expects enum member names such as Warning or RequiredPending.
        /// </summary>
        public AlertDefinition()
        {
            this.Severity = AlertCimElement.AlertSeverityType.Unspecified;
            this.SendEmail = AlertCimElement.AlertEmailNotificationType.NotRequired;
        }
    }

    [XmlRoot("AlertDefinitionList")]
    public class AlertDefinitionList
    {
        public List<AlertDefinition> AlertDefinitions { get; set; }
        protected static AlertDefinitionList _alertDefinitions = null;
        /// <summary>
        /// No lock is taken. When the registry value is empty, the file is missing or parsing
        /// fails, null is returned and the load is tried again on the next call; once loaded, later
        /// edits to the file are not picked up.
        /// </summary>
        public static AlertDefinitionList GetInstance()
        {
            if (_alertDefinitions == null)
            {
                string filePath = Registry.GetString("DALMEVIA System Config", "AlertDefinitionFilePath", "");
                if (!string.IsNullOrEmpty(filePath))
                {
                    if (System.IO.File.Exists(filePath))
                    {
                        _alertDefinitions = AlertDefinitionList.MakeFromFile(filePath);
                    }
                }
            }

            return _alertDefinitions;
        }

        /// <summary>
        /// Linear search with an ordinal, case-sensitive comparison; returns the first entry with
        /// that ID, or null.
        /// </summary>
        public AlertDefinition GetDefinition(string id)
        {
            foreach (AlertDefinition def in this.AlertDefinitions)
            {
                if (def.AlertID == id)
                {
                    return def;
                }
            }

            return null;
        }

        public static AlertDefinitionList MakeFromFile(string path)
        {
            try
            {
                using (StreamReader reader = new StreamReader(path))
                {
                    return AlertDefinitionList.MakeFromString(reader.ReadToEnd());
                }
            }
            catch (System.SystemException e)
            {
                WDSoftwareServicesLib.Log.Except(e.Message);
            }
            return null;
        }
        /// <summary>
        /// Empty input returns null without parsing; malformed XML is caught and logged, and also
        /// gives null.
        /// </summary>
        public static AlertDefinitionList MakeFromString(string xmlStr)
        {
            try
            {
                if (string.IsNullOrEmpty(xmlStr))
                {
                    return null;
                }

                using (XmlReader reader = XmlReader.Create(new StringReader(xmlStr)))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(AlertDefinitionList));
                    return (AlertDefinitionList)serializer.Deserialize(reader);
                }
            }
            catch (SystemException e)
            {
                WDSoftwareServicesLib.Log.Except(e.Message);
            }
            return null;
        }
    }
}
