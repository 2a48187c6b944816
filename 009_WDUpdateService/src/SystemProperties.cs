/*
 * Provides static access to the update service's persisted settings. Most of them are values under
 * the SoftwareUpdate registry key, read and written through the library's Registry helper. Getters
 * catch failures, log them, and return a default such as an empty string, 0 or Daily. Several
 * getters also write a fallback back to the registry, so later reads find it. The class also loads
 * the product identity XML file into registry values, and replaces that file, under a named mutex,
 * so these reads and copies do not overlap.
 */
using System;
using System.ServiceProcess;
using System.Management;
using WDSoftwareServicesLib;
using System.IO;
using System.Xml;
using System.Threading;

namespace WDUpdateService
{
    public class SystemProperties
    {
        public static string GetUpdateServerUrl()
        {
            string val = string.Empty;
            try
            {
                // A failed read falls through to the default below, like a missing value does.
                val = (string)Registry.GetValue(SystemProperties.SOFTWARE_UPDATE_KEY, SystemProperties.UPGRADE_SERVER_VALNAME);
            }
            catch
            {
                val = string.Empty;
            }
            if (val == null || val == string.Empty)
            {
                try
                {
                    // Falls back to the application setting and writes it back, so the next call
                    // finds the URL in the registry. If that step fails, the result is an empty
                    // string.
                    val = WDUpdateService.Properties.Settings.Default.UpgradeServerURL;
                    Registry.SetValue(SOFTWARE_UPDATE_KEY, UPGRADE_SERVER_VALNAME, val);
                }
                catch
                {
                    val = string.Empty;
                }
            }
            return val;
        }
    
        public static string GetOldIdentityFile()
        {
            string s = string.Empty;
            try
            {
                // The identity-file, version, post-update-path and update-set accessors below all
                // follow one pattern. The getter passes an empty default, logs any
                // SystemException, and returns empty. The setter logs and swallows
                // SystemException.
                s = (string)Registry.GetValue(SOFTWARE_UPDATE_KEY, OLD_ID_FILE_VALNAME, string.Empty);
            }
            catch (SystemException ex)
            {
                Log.Except(ex.Message);
                s = string.Empty;
            }

            return s;
        }

        public static void SetOldIdentityFile(string str)
        {
            try
            {
                Registry.SetValue(SOFTWARE_UPDATE_KEY, OLD_ID_FILE_VALNAME, str);
            }
            catch (SystemException ex)
            {
                Log.Except(ex.Message);
            }
        }

        public static string GetNewIdentityFile()
        {
            string s = string.Empty;
            try
            {
                s = (string)Registry.GetValue(SOFTWARE_UPDATE_KEY, NEW_ID_FILE_VALNAME, string.Empty);
            }
            catch (SystemException ex)
            {
                Log.Except(ex.Message);
                s = string.Empty;
            }

            return s;
        }

        public static void SetNewIdentityFile(string str)
        {
            try
            {
                Registry.SetValue(SOFTWARE_UPDATE_KEY, NEW_ID_FILE_VALNAME, str);
            }
            catch (SystemException ex)
            {
                Log.Except(ex.Message);
            }
        }


        public static string GetNewVersion()
        {
            string s = string.Empty;
            try
            {
                s = (string)Registry.GetValue(SOFTWARE_UPDATE_KEY, NEW_VERSION_VALNAME, string.Empty);
            }
            catch (SystemException ex)
            {
                Log.Except(ex.Message);
                s = string.Empty;
            }

            return s;
        }

        public static void SetNewVersion(string str)
        {
            try
            {
                Registry.SetValue(SOFTWARE_UPDATE_KEY, NEW_VERSION_VALNAME, str);
            }
            catch (SystemException ex)
            {
                Log.Except(ex.Message);
            }
        }

        /// <summary>
        /// Windows runs each command stored under this RunOnce key once, at the next sign-in, and
        /// then removes it. Unlike the other settings, the HKLM helpers are used here.
        /// </summary>
        private static string runOnceKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";
        private static string runOnceValName = @"WDSoftwareUpdateUpdater";

        public static string GetRunOnceCommand()
        {
            string s = string.Empty;
            try
            {
                s = (string)Registry.GetValueHKLM(runOnceKey, runOnceValName,string.Empty);
            }
            catch (SystemException ex)
            {
                Log.Except(ex.Message);
                s = string.Empty;
            }

            return s;
        }

        public static void SetRunOnceCommand(string cmd)
        {
            try
            {
                Registry.SetValueHKLM(runOnceKey, runOnceValName, cmd);
            }
            catch (SystemException ex)
            {
                Log.Except(ex.Message);
            }
        }

        public static string GetPostUpdatePath()
        {
            string s = string.Empty;
            try
            {
                s = (string)Registry.GetValue(SOFTWARE_UPDATE_KEY, POST_UPDATE_PATH_VALNAME, string.Empty);
            }
            catch (SystemException ex)
            {
                Log.Except(ex.Message);
                s = string.Empty;
            }

            return s;
        }

        public static void SetPostUpdatePath(string str)
        {
            try
            {
                Registry.SetValue(SOFTWARE_UPDATE_KEY, POST_UPDATE_PATH_VALNAME, str);
            }
            catch (SystemException ex)
            {
                Log.Except(ex.Message);
            }
        }


        public static string GetCurrentUpdateSetPath()
        {
            string s = string.Empty;
            try
            {
                s = (string)Registry.GetValue(SOFTWARE_UPDATE_KEY, CURRENT_UPDATE_SET_PATH_VALNAME, string.Empty);
            }
            catch (SystemException ex)
            {
                Log.Except(ex.Message);
                s = string.Empty;
            }

            return s;
        }

        public static void SetCurrentUpdateSetPath(string path)
        {
            try
            {
                // Stores an empty string in place of null, so that a cleared update set reads back
                // as empty.
                if (path == null) path = string.Empty;
                Registry.SetValue(SOFTWARE_UPDATE_KEY, CURRENT_UPDATE_SET_PATH_VALNAME, path);
            }
            catch (SystemException ex)
            {
                Log.Except(ex.Message);
            }
        }

        public static int GetCurrentUpdateSetCount()
        {
            int i = 0;
            try
            {
                // The count and index are cast to int and fall back to 0 after any
                // SystemException. So a missing or non-integer value reads as 0.
                i = (int)Registry.GetValue(SOFTWARE_UPDATE_KEY, CURRENT_UPDATE_SET_COUNT_VALNAME, 0);
            }
            catch (SystemException ex)
            {
                i = 0;
                Log.Except(ex.Message);
            }
            return i;
        }

        public static void SetCurrentUpdateSetCount(int val)
        {
            try
            {
                Registry.SetValue(SOFTWARE_UPDATE_KEY, CURRENT_UPDATE_SET_COUNT_VALNAME, val);
            }
            catch (SystemException ex)
            {
                Log.Except(ex.Message);
            }
        }

        public static int GetCurrentUpdateSetIndex()
        {
            int i = 0;
            try
            {
                i = (int)Registry.GetValue(SOFTWARE_UPDATE_KEY, CURRENT_UPDATE_SET_INDEX_VALNAME, 0);
            }
            catch (SystemException ex)
            {
                i = 0;
                Log.Except(ex.Message);
            }
            return i;
        }

        public static void SetCurrentUpdateSetIndex(int val)
        {
            try
            {
                Registry.SetValue(SOFTWARE_UPDATE_KEY, CURRENT_UPDATE_SET_INDEX_VALNAME, val);
            }
            catch (SystemException ex)
            {
                Log.Except(ex.Message);
            }
        }

        public static bool GetAutoInstallFlag()
        {
            bool bRet = false;

            try
            {
                // Any non-zero value means on. Example: a stored 2 gives true.
                bRet = ((int)Registry.GetValue(SOFTWARE_UPDATE_KEY, AUTO_INSTALL_FLAG_VALNAME) == 0) ? false : true;
            }
            catch
            {
                bRet = false;
                // On any read or cast failure, the flag is written as 0, so auto install stays off
                // until it is set explicitly.
                Registry.SetValue(SOFTWARE_UPDATE_KEY, AUTO_INSTALL_FLAG_VALNAME, 0);
            }

            return bRet;
        }

        public static int GetAutoInstallDay()
        {
            int i = 0;

            try
            {
                // Like the flag, a failed read of the day or hour writes 0 back and returns 0.
                i = (int)Registry.GetValue(SOFTWARE_UPDATE_KEY, AUTO_INSTALL_DAYOFWEEK_VALNAME);
            }
            catch
            {
                i = 0;
                Registry.SetValue(SOFTWARE_UPDATE_KEY, AUTO_INSTALL_DAYOFWEEK_VALNAME, 0);
            }

            return i;
        }

        public static int GetAutoInstallHour()
        {
            int i = 0;

            try
            {
                i = (int)Registry.GetValue(SOFTWARE_UPDATE_KEY, AUTO_INSTALL_HOUROFDAY_VALNAME);
            }
            catch
            {
                i = 0;
                Registry.SetValue(SOFTWARE_UPDATE_KEY, AUTO_INSTALL_HOUROFDAY_VALNAME, 0);
            }

            return i;
        }

        public static DateTime GetLastUpdateTime()
        {
            // The timestamp accessors store and load DateTime values through SystemSettings. The
            // setters always stamp the local DateTime.Now, except SetNextUpdateTime, which takes
            // the computed time.
            return SystemSettings.GetDateTime(SOFTWARE_UPDATE_KEY, LAST_UPDATE_TIME_VALNAME);
        }

        public static void SetLastUpdateTime()
        {
            SystemSettings.SetDateTime(SOFTWARE_UPDATE_KEY, LAST_UPDATE_TIME_VALNAME, DateTime.Now);
        }
        
        public static DateTime GetLastAutoUpdateTime()
        {
            return SystemSettings.GetDateTime(SOFTWARE_UPDATE_KEY, LAST_AUTO_UPDATE_TIME_VALNAME);
        }

        public static void SetLastAutoUpdateTime()
        {
            SystemSettings.SetDateTime(SOFTWARE_UPDATE_KEY, LAST_AUTO_UPDATE_TIME_VALNAME, DateTime.Now);
        }

        public static DateTime GetNextAutoUpdateTime()
        {
            return SystemSettings.GetDateTime(SOFTWARE_UPDATE_KEY, NEXT_AUTO_UPDATE_TIME_VALNAME);
        }

        public static void SetNextUpdateTime(DateTime time)
        {
            SystemSettings.SetDateTime(SOFTWARE_UPDATE_KEY, NEXT_AUTO_UPDATE_TIME_VALNAME, time);
        }

        public static DateTime GetLastUpdateCheckTime()
        {
            return SystemSettings.GetDateTime(SOFTWARE_UPDATE_KEY, LAST_UPDATE_CHECK_TIME_VALNAME);
        }

        public static void SetLastUpdateCheckTime()
        {
            SystemSettings.SetDateTime(SOFTWARE_UPDATE_KEY, LAST_UPDATE_CHECK_TIME_VALNAME, DateTime.Now);
        }

        public static string GetAppDataFolder(string subFolder)
        {
            // Example: with subFolder "Logs" this yields CommonApplicationData\ObsaVio\Logs. With
            // a null or empty subFolder it yields CommonApplicationData\ObsaVio.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            path = System.IO.Path.Combine(path, "ObsaVio");
            if (!string.IsNullOrEmpty(subFolder))
            {
                return System.IO.Path.Combine(path, subFolder);
            }
            else
            {
                return path;
            }
        }

        public static void SetSoftwareVersion(string str)
        {            
            try
            {
                Registry.SetValue("", SOFTWARE_VERSION_VALNAME, str);
            }
            catch
            {                
            }
        }

        public static string GetSoftwareVersion()
        {
            string softwareVersion = "0.0.0.0";
            
            try
            {
                softwareVersion = (string)Registry.GetValue("", SOFTWARE_VERSION_VALNAME);
            }
            catch
            {
                softwareVersion = "0.0.0.0";                
            }

            if (string.IsNullOrEmpty(softwareVersion))
            {
                try
                {
                    // Repopulates the values from the identity file, then reads again. If that
                    // also throws, the result is an empty string.
                    LoadProductIdentity();
                    softwareVersion = (string)Registry.GetValue("", SOFTWARE_VERSION_VALNAME);
                }
                catch
                {
                    softwareVersion = "";
                }
            }
                
            return softwareVersion;
        }

        public static void SetSoftwareType(string str)
        {
            try
            {
                Registry.SetValue("", SystemProperties.SOFTWARE_TYPE_VALNAME, str);
            }
            catch
            {
            }
        }

        public static string GetSoftwareType()
        {
            string softwareType = "";

            try
            {
                softwareType = (string)Registry.GetValue("", SOFTWARE_TYPE_VALNAME);
            }
            catch
            {
                softwareType = "";
            }

            if (string.IsNullOrEmpty(softwareType))
            {
                try
                {
                    // Falls back to the application setting and persists it, like
                    // GetUpdateServerUrl does.
                    softwareType = WDUpdateService.Properties.Settings.Default.SoftwareType;
                    Registry.SetValue("", SOFTWARE_TYPE_VALNAME, softwareType);
                }
                catch
                {
                    softwareType = "";
                }
            }

            return softwareType;
        }

        public static UpdateCheckFrequency GetUpdateCheckFrequency()
        {
            UpdateCheckFrequency frequency = UpdateCheckFrequency.Daily;

            try
            {
                // The value read is cast straight to the enum. A failure of the read or the cast
                // returns Daily.
                frequency = (UpdateCheckFrequency)Registry.GetValue(SOFTWARE_UPDATE_KEY, UPDATE_CHECK_FREQ_VALNAME, 1);
            }
            catch
            {
                frequency = UpdateCheckFrequency.Daily;
            }

            return frequency;
        }

        /// <summary>
        /// Builds the path on the system drive root. Example: with a system directory of
        /// C:\Windows\System32 it yields C:\DALMEVIA\Identity.xml.
        /// </summary>
        public static string GetIdentityFilePath()
        {
            string identityFilePath = string.Empty;

            try
            {
                identityFilePath = GetSystemDriveRoot();
                identityFilePath = System.IO.Path.Combine(identityFilePath, "DALMEVIA", IDENTITY_FILE_NAME);
            }
            catch (System.Exception)
            {
                // Any failure while building the path yields an empty string, not an exception.
                return string.Empty;
            }

            return identityFilePath;
        }

        /// <summary>
        /// The root of the system directory's drive. Where there is no system directory (Mono on
        /// Linux) the SystemDrive environment variable stands for it, else "/".
        /// </summary>
        private static string GetSystemDriveRoot()
        {
            if (string.IsNullOrEmpty(Environment.SystemDirectory))
            {
                return Environment.GetEnvironmentVariable("SystemDrive") ?? "/";
            }
            return System.IO.Path.GetPathRoot(Environment.SystemDirectory);
        }

        /// <summary>
        /// Falls back to DALMEVIA on the system drive root and persists that as ProductDir.
        /// </summary>
        public static string GetTargetDir()
        {
            string path = string.Empty;

            try
            {
                // Reads ProductDir under the same empty key that holds Version and SoftwareType.
                // The fallback is written there.
                path = (string)Registry.GetValue("", PRODUCT_DIR_VALNAME);
            }
            catch
            {
                path = string.Empty;
            }

            if (string.IsNullOrEmpty(path))
            {
                try
                {
                    path = GetSystemDriveRoot();
                    path = System.IO.Path.Combine(path, "DALMEVIA");

                    Registry.SetValue("", PRODUCT_DIR_VALNAME, path);
                }
                catch
                {
                    path = string.Empty;
                }
            }

            return path;
        }

        /// <summary>
        /// Not used by the methods shown. Process-wide exclusion comes from the named mutex below.
        /// </summary>
        private static object lockIdentityFileObject = new object();

        /// <summary>
        /// A named mutex is visible across processes, so any process that opens this name is
        /// serialized with these file reads and copies.
        /// </summary>
        private static string identityMutexName = "wdIdentityFileMutex";

        public static void LoadProductIdentity()
        {
            string regKey = "";
            // An empty path from GetIdentityFilePath makes StreamReader throw. That exception is
            // logged by the inner catch.
            string identityFile = GetIdentityFilePath();            
            string propertyName = null; 

            try
            {
                // Constructing the mutex with false does not take ownership. Ownership comes from
                // WaitOne below.
                using (System.Threading.Mutex identityFileMutex = new System.Threading.Mutex(false, identityMutexName))
                {
                    try
                    {
                        Log.Debug("LoadProductIdentity: waiting for identityFileMutex...");
                        // Waits up to 10 seconds; the mutex is released once the file is read.
                        if (identityFileMutex.WaitOne(10000))
                        {
                            Log.Info("LoadProductIdentity: loading identity file {0}.", identityFile);

                            try
                            {
                                using (StreamReader stream = new StreamReader(identityFile))
                                {
                                    using (XmlReader reader = XmlReader.Create(stream))
                                    {
                                        while (reader.Read())
                                        {
                                            if (reader.NodeType == XmlNodeType.Element)
                                            {
                                                propertyName = reader.Name;
                                                // Only the listed element names are copied into the
                                                // registry. Other elements are read past and
                                                // ignored.
                                                switch (propertyName)
                                                {
                                                    case "Version":
                                                        // Version is built from its child elements by
                                                        // ReadVersionString, not taken as text.
                                                        Registry.SetValue(regKey, propertyName, ReadVersionString(reader));
                                                        break;
                                                    case "Model":
                                                    case "ModelFamilyName":
                                                        // Model and ModelFamilyName are both saved under
                                                        // ModelFamilyName, so whichever comes later in the
                                                        // file wins.
                                                        Registry.SetValue(regKey, "ModelFamilyName", reader.ReadElementString().Trim());
                                                        break;
                                                    case "Name":
                                                    case "Description":
                                                    case "ProductModelURL":
                                                    case "Manufacturer":
                                                    case "ManufacturerURL":
                                                        Registry.SetValue(regKey, propertyName, reader.ReadElementString().Trim());
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                // Released in finally, so a parse error does not leave the mutex
                                // held. Values written before the error stay in the registry.
                                identityFileMutex.ReleaseMutex();
                            }
                        }
                        else
                        {
                            Log.Warning("LoadProductIdentity: identityFileMutex timeout while loading identity file {0}.", identityFile);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are logged and not rethrown, so callers cannot tell a failed
                        // load from a successful one.
                        Log.Except(ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Except(ex.Message);
            }
        }

        /// <summary>
        /// Copies newid over oldid under the identity mutex and then reloads the registry values
        /// from the file. It returns true only when the copy succeeded.
        /// </summary>
        public static bool ReplaceProductIdentity(string newid, string oldid)
        {
            bool bChanged = false;

            try
            {
                using (System.Threading.Mutex identityFileMutex = new System.Threading.Mutex(false, identityMutexName))
                {
                    try
                    {
                        Log.Debug("ReplaceProductIdentity: waiting for identityFileMutex...");
                        if (identityFileMutex.WaitOne(10000))
                        {
                            Log.Info("ReplaceProductIdentity: copying identity file {0} to {1}.", newid, oldid);
                            try
                            {
                                // Resets the destination's attributes so that a read-only copy can
                                // be overwritten. If oldid does not exist this throws, the
                                // exception is logged, and the result stays false.
                                System.IO.File.SetAttributes(oldid, System.IO.FileAttributes.Normal);
                                System.IO.File.Copy(newid, oldid, true);
                                bChanged = true;
                            }
                            finally
                            {
                                identityFileMutex.ReleaseMutex();
                            }
                        }
                        else
                        {
                            Log.Warning("ProcessIdentityCommand: identityFileMutex timeout while copying identity file {0}.", oldid);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Except(ex.Message);
                    }
                }

                if (bChanged)
                {
                    // Runs after the mutex is released and disposed, so LoadProductIdentity can
                    // take it itself. A failed reload does not change the result.
                    LoadProductIdentity();
                }
            }
            catch(Exception ex)
            {
                Log.Warning("ReplaceProductIdentity: exception copying identity file {0} to {1}; {2}", newid, oldid, ex.Message);
            }

            return bChanged;
        }

        private static string ReadVersionString(XmlReader reader)
        {
            string val = "";

            reader.ReadToFollowing("Major");
            val = reader.ReadElementContentAsString();

            reader.ReadToFollowing("Minor");
            val += "." + reader.ReadElementContentAsString();

            reader.ReadToFollowing("Drop");
            val += "." + reader.ReadElementContentAsString();

            reader.ReadToFollowing("Build");
            val += "." + reader.ReadElementContentAsString();

            // Advances until the next end element, which leaves the reader past the Version block
            // for the caller's loop.
            while (reader.Read() && reader.NodeType != XmlNodeType.EndElement)
            {
            }

            return val;
        }

        /// <summary>
        /// Names of values under SOFTWARE_UPDATE_KEY. The exceptions are SOFTWARE_VERSION_VALNAME,
        /// SOFTWARE_TYPE_VALNAME and PRODUCT_DIR_VALNAME, which the methods above use with the
        /// empty key.
        /// </summary>
        public static string IDENTITY_FILE_NAME = "Identity.xml";
        public static string SOFTWARE_UPDATE_KEY = "SoftwareUpdate";
        public static string UPGRADE_SERVER_VALNAME = "UpgradeServerURL";
        public static string OLD_ID_FILE_VALNAME = "OldIdentityFile";
        public static string NEW_ID_FILE_VALNAME = "NewIdentityFile";
        public static string NEW_VERSION_VALNAME = "NewVersion";
        public static string POST_UPDATE_PATH_VALNAME = "PostUpdatePath";
        public static string CURRENT_UPDATE_SET_PATH_VALNAME = "CurrentUpdateSetPath";
        public static string CURRENT_UPDATE_SET_COUNT_VALNAME = "CurrentUpdateSetCount";
        public static string CURRENT_UPDATE_SET_INDEX_VALNAME = "CurrentUpdateSetIndex";
        public static string AUTO_INSTALL_FLAG_VALNAME = "AutoInstallFlag";
        public static string AUTO_INSTALL_DAYOFWEEK_VALNAME = "AutoInstallDayOfWeek";
        public static string AUTO_INSTALL_HOUROFDAY_VALNAME = "AutoInstallHourOfDay";
        public static string LAST_AUTO_UPDATE_TIME_VALNAME = "LastAutoUpdateTime";
        public static string NEXT_AUTO_UPDATE_TIME_VALNAME = "NextAutoUpdateTime";
        public static string LAST_UPDATE_TIME_VALNAME = "LastUpdateTime";
        public static string LAST_UPDATE_CHECK_TIME_VALNAME = "LastUpdateCheckTime";
        public static string SOFTWARE_VERSION_VALNAME = "Version";
        public static string SOFTWARE_TYPE_VALNAME = "SoftwareType";
        public static string UPDATE_CHECK_FREQ_VALNAME = "UpdateCheckFrequency";
        public static string PRODUCT_DIR_VALNAME = "ProductDir";
    }
}
