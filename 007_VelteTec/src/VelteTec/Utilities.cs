/*
 * Creates a folder if it does not exist, logging any system exception from the check or creation
 * instead of rethrowing it.
 */
using System;
using System.IO;

using WDSoftwareServicesLib;

namespace VelteTec
{
    public class Utilities
    {
        public static void CheckFolder(string folderName)
        {
            try
            {
                if (!Directory.Exists(folderName))
                    Directory.CreateDirectory(folderName);
            }
            catch (System.SystemException se)
            {
                Log.Except(se.Message);
            }
        }
    }
}
