/*
 * Finds the identity XML file in a fixed folder at the root of the system drive, reads a four-part
 * version from it, and swaps in a replacement file. GetIdentityFilePath is the base for both the
 * ".bak" and ".tmp" paths, so an empty result there makes the other methods give up. GetVersion
 * reads through GetIdentityXml, which turns any load failure into null, and GetVersionObject
 * parses that string. SetNewIdentity backs up the current file, stages the new one as a temp file,
 * then deletes the current file and moves the temp file into its place.
 */
using System;
using WDSoftwareServicesLib;
using System.IO;
using System.Xml;

namespace VelteTec
{
    public class Identity
    {
        public static string IDENTITY_FILE_NAME = "Identity.xml";

        /// <summary>
        /// Returns the file under a folder at the root of the system drive, e.g.
        /// C:\DALMEVIA\Identity.xml, or an empty string if the path cannot be built.
        /// </summary>
        public static string GetIdentityFilePath()
        {
            string strIdentityFilePath = string.Empty;
            try
            {
                // For a system directory such as C:\Windows\System32, GetPathRoot yields "C:\", so
                // the result is "C:\" plus the folder plus the file name.
                strIdentityFilePath = Path.GetPathRoot(Environment.SystemDirectory);
                strIdentityFilePath = Path.Combine(strIdentityFilePath, "DALMEVIA", IDENTITY_FILE_NAME);
            }
            catch (Exception)
            {
                return string.Empty;
            }
            return strIdentityFilePath;
        }
        public static string GetIdentityFileBackupPath()
        {
            string strIdentityFilePath = GetIdentityFilePath();
            if (string.IsNullOrEmpty(strIdentityFilePath))
            {
                return string.Empty;
            }
            return strIdentityFilePath = strIdentityFilePath + ".bak";
        }

        protected static XmlElement GetIdentityXml()
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external resources the document refers to,
            // such as a DTD.
            doc.XmlResolver = null;
            try
            {
                // A missing, unreadable or malformed file, or an empty path, throws here and is
                // reported to callers as null.
                doc.Load(GetIdentityFilePath());
                return doc.DocumentElement;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string GetVersion()
        {
            string strVersion = string.Empty;
            XmlElement idRoot = GetIdentityXml();
            if (null != idRoot)
            {
                XmlNode node = null;
                // Major
                node = idRoot.SelectSingleNode("/Project/Version/Major");
                if (null == node) return string.Empty;
                strVersion = node.InnerText;
                // Minor
                node = idRoot.SelectSingleNode("/Project/Version/Minor");
                if (null == node) return string.Empty;
                strVersion = strVersion + "." + node.InnerText;
                // Drop
                node = idRoot.SelectSingleNode("/Project/Version/Drop");
                if (null == node) return string.Empty;
                strVersion = strVersion + "." + node.InnerText;
                // Build
                node = idRoot.SelectSingleNode("/Project/Version/Build");
                if (null == node) return string.Empty;
                strVersion = strVersion + "." + node.InnerText;
            }
            return strVersion;
        }
        public static Version GetVersionObject()
        {
            Version versionObject = null;
            string strVersion = GetVersion();
            if (string.IsNullOrEmpty(strVersion)) return null;

            try
            {
                // Non-numeric parts throw and come back as null, as does an empty string, which is
                // rejected before parsing.
                versionObject = new Version(strVersion);
            }
            catch (Exception)
            {
                return null;
            }
            return versionObject;
        }

        public static bool SetNewIdentity(string strNewIdentityFilePath)
        {
            // Get the id file path
            string strLocalIDFile = GetIdentityFilePath();
            if (string.IsNullOrEmpty(strLocalIDFile)) return false;

            string strBackupIDFile = GetIdentityFileBackupPath();
            if (string.IsNullOrEmpty(strBackupIDFile)) return false;

            // Build temp file name
            string strTempIDFile = strLocalIDFile + ".tmp";

            // Save Backup
            try
            {
                // A failed backup, for example when no current file exists yet, does not stop the
                // replacement.
                File.Copy(strLocalIDFile, strBackupIDFile, true);
            }
            catch (Exception)
            {
                // We don't care
            }

            // Staging to a temp file first means a failed copy leaves the current identity file
            // untouched.
            try
            {
                // Copy new file to temp one
                File.Copy(strNewIdentityFilePath, strTempIDFile, true);
            }
            catch (Exception e)
            {
                Log.Warning("Failed to copy new Identity.xml file '{0}' to temp file '{1}': {2}", strNewIdentityFilePath, strTempIDFile, e);
                return false;
            }

            // The existing file is deleted first because File.Move throws when the destination
            // exists. If the move then fails, the method returns false and the .tmp file stays
            // where it is.
            try
            {
                // Delete existing file
                if (File.Exists(strLocalIDFile))
                    File.Delete(strLocalIDFile);

                // Rename temp to exiting
                File.Move(strTempIDFile, strLocalIDFile);
            }
            catch (Exception e)
            {
                Log.Warning("Failed to rename Identity.xml file from temp file '{0}': {1}", strTempIDFile, e);
                return false;
            }

            return true;
        }
    }
}
