using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using WDSoftwareServicesLib;

namespace NorsaVan
{
    /// <summary>
    /// Represents the LCD Daemon display strings and their associated IDs.
    /// </summary>
    [XmlRoot("LcdDisplayStringList")]
    public class LcdDisplayStringList
    {
        /// <summary>
        /// Cached LcdDisplayStringList instance.
        /// </summary>
        protected static volatile LcdDisplayStringList _stringList = null;
        protected static volatile object _listLock = new object();


        /// <summary>
        /// Get all display strings
        /// </summary>
        public List<LcdDisplayString> LcdDisplayStrings { get; set; }

        /// <summary>
        /// Get the path of the localized LCD string list XML, falling back to the given default path.
        /// </summary>
        /// <returns>Path of the file to load, null if none exists.</returns>
        public static string GetLocalizedFilePath(string fullPath)
        {
            string localizedFile = null;

            if (!String.IsNullOrEmpty(fullPath))
            {
                string languageRegion = WDSoftwareServicesLib.SystemSettings.GetLanguageRegion();
                string fileDir = Path.GetDirectoryName(fullPath);
                string fileName = Path.GetFileNameWithoutExtension(fullPath);
                string fileType = Path.GetExtension(fullPath);

                // For "strings.xml" and a region "fr-FR" this looks for "strings.fr-FR.xml" in the
                // same folder.
                string fullName = Path.Combine(fileDir, fileName + "." + languageRegion + fileType);

                Log.Info("Localized LCD String File: {0}...", fullName);

                if (File.Exists(fullName))
                {
                    localizedFile = fullName;
                }
                else
                {
                    Log.Debug("File does not exist: {0}...", fullName);
                    // Falls back to the unlocalized file, then to null.
                    if (File.Exists(fullPath))
                    {
                        localizedFile = fullPath;
                    }
                    else
                    {
                        Log.Debug("Default file does not exist: {0}...", fullPath);
                    }
                }
                if (String.IsNullOrEmpty(localizedFile))
                {
                    Log.Error("Cannot find LCD String File");
                }
            }

            return localizedFile;
        }

        /// <summary>
        /// Read Registry to get path of LCD string list XML and load it.
        /// </summary>
        /// <returns>Instance of LcdDisplayStringList.</returns>
        public static LcdDisplayStringList GetInstance()
        {
            lock (_listLock)
            {
                try
                {
                    // A failed load leaves null, so every later call tries the registry and file
                    // again.
                    if (_stringList == null)
                    {
                        string filepath = GetLocalizedFilePath(WDSoftwareServicesLib.Registry.GetString(
                            "LcdService",
                            "DisplayStringsFilePath",
                            ""));
                        if (!String.IsNullOrEmpty(filepath))
                        {
                            _stringList = MakeFromFile(filepath);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Except(e.Message);
                }
            }
            return _stringList;
        }

        /// <summary>
        /// this is the constructor, deserializes a DisplayStringList from the given XML file.
        /// </summary>
        /// <param name="path">Path containing the serialized XML document from which to instantiate this class.</param>
        /// <returns>Instance of LcdDisplayStringList.</returns>
        public static LcdDisplayStringList MakeFromFile(string path)
        {
            try
            {
                using (StreamReader stream = new StreamReader(path))
                {
                    return MakeFromString(stream.ReadToEnd());
                }
            }
            catch (Exception e)
            {
                Log.Except(e.Message);
            }
            // Read and parse errors are logged and give null, which callers treat as no strings.
            return null;
        }

        /// <summary>
        /// this is the constructor, deserializes a DisplayStringList from the given XML string.
        /// </summary>
        /// <param name="xmlStr">Serialized XML document from which to instantiate this class.</param>
        /// <returns>Instance of LcdDisplayStringList.</returns>
        public static LcdDisplayStringList MakeFromString(string xmlStr)
        {
            if (String.IsNullOrEmpty(xmlStr))
            {
                return null;
            }
            try
            {
                using (XmlReader xmlReader = XmlReader.Create(new StringReader(xmlStr)))
                {
                    // Element names must match the XmlRoot and XmlElement names, or the values
                    // stay null.
                    XmlSerializer serializer = new XmlSerializer(typeof(LcdDisplayStringList));
                    return (LcdDisplayStringList)serializer.Deserialize(xmlReader);
                }
            }
            catch (Exception e)
            {
                Log.Except(e.Message);
            }
            return null;
        }
    }


    /// <summary>
    /// Represents one LCD Daemon display string and its associated ID.
    /// </summary>
    public class LcdDisplayString
    {
        [XmlElement("ID")]
        public string ID { get; set; }

        [XmlElement("LCDLine0")]
        public string LCDLine0 { get; set; }

        [XmlElement("LCDLine1")]
        public string LCDLine1 { get; set; }

        [XmlElement("PageType")]
        public string PageType { get; set; }
    }
}
