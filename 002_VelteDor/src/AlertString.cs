/*
 * Supplies the display texts (title, description, steps) for each alert ID, loaded from a
 * per-language XML file. GetInstance builds the path with GetLocalizedFilePath, deserializes the
 * file through MakeFromFile and MakeFromString, and keeps the result in a static cache guarded by
 * _listLock. The static getters look an ID up in that cache and fall back to an empty string.
 * SetStrings edits or adds entries in the same cached list, so every later lookup in the process
 * sees the change. NORVENOR_Alert.RaiseAlert reads titles and descriptions from here when a caller
 * leaves caption or message null.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using WDSoftwareServicesLib;

namespace VelteDor
{
    public class AlertString
    {
        [XmlElement("AlertID")]
        public string AlertID { get; set; }

        [XmlElement("Title")]
        public string Title { get; set; }

        [XmlElement("Description")]
        public string Description { get; set; }

        [XmlElement("AlertSteps")]
        public string AlertSteps { get; set; }

        /// <summary>
        /// Empty strings rather than null, so entries whose XML lacks a text element still give the
        /// getters a non-null value.
        /// </summary>
        public AlertString()
        {
            Title = string.Empty;
            Description = string.Empty;
            AlertSteps = string.Empty;
        }

        /// <summary>
        /// A null alertSteps becomes an empty string, but a null title or message is stored as
        /// null.
        /// </summary>
        public AlertString(string id, string title, string message, string alertSteps = null)
        {
            this.AlertID = id;
            this.Title = title;
            this.Description = message;
            this.AlertSteps = (alertSteps == null) ? string.Empty : alertSteps;
        }
    }

    [XmlRoot("AlertStringList")]
    public class AlertStringList
    {
        public List<AlertString> AlertStrings { get; set; }
        protected static AlertStringList _AlertStrings = null;
        protected static volatile object _listLock = new object();

        /// <summary>
        /// The whole check-and-load runs under the lock, so concurrent first calls load the file
        /// once. A failed load leaves the cache null, logs a warning and is retried on every call;
        /// a successful one is never refreshed.
        /// </summary>
        public static AlertStringList GetInstance()
        {
            lock (_listLock)
            {
                try
                {
                    if (_AlertStrings == null)
                    {
                        string filePath = GetLocalizedFilePath(Registry.GetString("DALMEVIA System Config", "AlertStringFilePath", ""));
                        if (!string.IsNullOrEmpty(filePath))
                        {
                            _AlertStrings = AlertStringList.MakeFromFile(filePath);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    Log.Except(e.Message);
                }

                if (_AlertStrings == null)
                {
                    Log.Warning("AlertStringList.GetInstance: could not get instance of AlertStringList");
                }
                return _AlertStrings;
            }
        }

        /// <summary>
        /// Inserts the culture between the file name and its extension: given C:\cfg\alerts.xml and
        /// a culture of de-DE, it tries C:\cfg\alerts.de-DE.xml first, then C:\cfg\alerts.xml.
        /// Returns null for null or empty input, or when neither file exists.
        /// </summary>
        public static string GetLocalizedFilePath(string fullPath)
        {
            string localizedFilename = null;

            if (!string.IsNullOrEmpty(fullPath))
            {
                string culture = SystemSettings.GetLanguageRegion();
                string localizedFullPath = Path.Combine(Path.GetDirectoryName(fullPath), Path.GetFileNameWithoutExtension(fullPath) + "." + culture + Path.GetExtension(fullPath));
                Log.Info("Localized Alert String File: {0}...", localizedFullPath);

                if (File.Exists(localizedFullPath))
                {
                    localizedFilename = localizedFullPath;
                }
                else
                {
                    Log.Debug("File does not exist: {0}...", localizedFullPath);

                    if (File.Exists(fullPath))
                    {
                        localizedFilename = fullPath;
                    }
                    else
                    {
                        Log.Debug("Default file does not exist: {0}...", fullPath);
                    }
                }

                if (string.IsNullOrEmpty(localizedFilename))
                {
                    Log.Error("Cannot find Alert String File");
                }
            }

            return localizedFilename;
        }

        /// <summary>
        /// Returns an empty string when the list could not be loaded or the ID has no entry;
        /// GetMessage and GetAlertSteps follow the same pattern for Description and AlertSteps.
        /// </summary>
        public static string GetCaption(string id)
        {
            string caption = string.Empty;
            AlertStringList strings = AlertStringList.GetInstance();
            if (strings != null)
            {
                AlertString str = strings.GetStringSet(id);
                if (str != null)
                {
                    caption = str.Title;
                }
            }
            return caption;
        }
        public static string GetMessage(string id)
        {
            string message = string.Empty;
            AlertStringList strings = AlertStringList.GetInstance();
            if (strings != null)
            {
                AlertString str = strings.GetStringSet(id);
                if (str != null)
                {
                    message = str.Description;
                }
            }
            return message;
        }
        public static string GetAlertSteps(string id)
        {
            string alertSteps = string.Empty;
            AlertStringList strings = AlertStringList.GetInstance();
            if (strings != null)
            {
                AlertString str = strings.GetStringSet(id);
                if (str != null)
                {
                    alertSteps = str.AlertSteps;
                }
            }
            return alertSteps;
        }
        /// <summary>
        /// Changes only the cached list in memory; nothing here writes back to the file. A new
        /// entry gets empty AlertSteps from the default constructor, and an existing entry keeps
        /// its steps. If the list cannot be loaded, the call does nothing.
        /// </summary>
        public static void SetStrings(string id, string title, string message)
        {
            try
            {
                AlertStringList strings = AlertStringList.GetInstance();
                if (strings != null)
                {
                    AlertString str = strings.GetStringSet(id);
                    if (str == null)
                    {
                        str = new AlertString();
                        str.AlertID = id;
                        str.Title = title;
                        str.Description = message;
                        strings.AlertStrings.Add(str);
                    }
                    else
                    {
                        str.Title = title;
                        str.Description = message;
                    }
                }
            }
            catch (System.Exception e)
            {
                WDSoftwareServicesLib.Log.Except(e.Message);
            }
        }

        /// <summary>
        /// Instance lookup used by the static getters and by NORVENOR_Alert; the first entry with
        /// an equal ID wins, and null is returned when none matches.
        /// </summary>
        public AlertString GetStringSet(string id)
        {
            foreach (AlertString str in this.AlertStrings)
            {
                if (str.AlertID == id)
                {
                    return str;
                }
            }

            return null;
        }

        public static AlertStringList MakeFromFile(string path)
        {
            try
            {
                using (StreamReader reader = new StreamReader(path))
                {
                    return AlertStringList.MakeFromString(reader.ReadToEnd());
                }
            }
            catch (System.SystemException e)
            {
                WDSoftwareServicesLib.Log.Except(e.Message);
            }
            return null;
        }
        /// <summary>
        /// Empty input yields null; deserialization errors are logged and yield null, which
        /// GetInstance treats as not loaded.
        /// </summary>
        public static AlertStringList MakeFromString(string xmlStr)
        {
            try
            {
                if (string.IsNullOrEmpty(xmlStr))
                {
                    return null;
                }

                using (XmlReader reader = XmlReader.Create(new StringReader(xmlStr)))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(AlertStringList));
                    return (AlertStringList)serializer.Deserialize(reader);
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
