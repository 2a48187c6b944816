using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using WDSoftwareServicesLib;

namespace NorsaVan
{
    /// <summary>
    /// Wrapper for a LcdDisplayString list that provides fast key lookup.
    /// </summary>
    public class DisplayStringList : Dictionary<string, string>
    {
        protected static DisplayStringList singleton;
        /// <summary>
        /// return singleton DisplayStringList instance.
        /// </summary>
        /// <returns>reference to the singleton DisplayStringList</returns>
        public static DisplayStringList GetInstance()
        {
            if (null == singleton)
            {
                // Built on first use and not locked; an empty dictionary results if no string file
                // loaded.
                singleton = new DisplayStringList();
            }
            return singleton;
        }

        /// <summary>
        /// Creates a DisplayStringList based on the LcdDisplayStringList configured in the Registry.
        /// </summary>
        public DisplayStringList()
        {
            LcdDisplayStringList LCDStringList = LcdDisplayStringList.GetInstance();
            // Just in case we don't have an LCDStringList available, avoid creating a NULL reference condition.
            if (LCDStringList != null)
            {
                foreach (LcdDisplayString lcdDisplayString in LCDStringList.LcdDisplayStrings)
                {
                    // Each ID gives two keys, one per LCD line; a duplicate ID throws from
                    // Dictionary.Add.
                    Add(lcdDisplayString.ID, lcdDisplayString.LCDLine0, 0);
                    Add(lcdDisplayString.ID, lcdDisplayString.LCDLine1, 1);
                }
            }
        }

        /// <summary>
        /// Created a DisplayStringList from a file.
        /// </summary>
        /// <param name="filename">The path of the file to read the list of strings from.</param>
        public DisplayStringList(string filename)
        {
            Load(filename);
        }

        /// <summary>
        /// Get the message for the given Id on line.
        /// </summary>
        /// <param name="id">The ID of the message</param>
        /// <param name="line">The line (0 or 1) of the message to return</param>
        /// <returns>The message associated with the id and line.</returns>
        public string Line(string id, int line)
        {
            // A missing key throws KeyNotFoundException instead of returning empty text.
            return this[Key(id, line)];
        }

        /// <summary>
        /// Adds the string val to the list, associated with the given id and line.
        /// </summary>
        /// <param name="id">The ID associated with the string.</param>
        /// <param name="val">The message.</param>
        /// <param name="line">The line of the message to add (0 or 1).</param>
        public void Add(string id, string val, int line)
        {
            Add(Key(id, line), val);
        }

        /// <summary>
        /// Loads the given file containing the list of strings.
        /// </summary>
        /// <param name="filename">The path of the file to use to populate the DisplayStringList.</param>
        public void Load(string filename)
        {
        }

        /// <summary>
        /// Creates the key to use for a particular ID and line.
        /// </summary>
        public static string Key(string id, int line)
        {
            // The line number is padded to two digits: ("DriveCount", 0) gives "DriveCount00".
            return String.Format("{0}{1:D2}", id, line);
        }
    }
}
