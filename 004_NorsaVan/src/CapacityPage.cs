using System;
using System.Collections.Generic;
using WDSoftwareServicesLib;

namespace NorsaVan
{
    /// <summary>
    /// The Capacity Page refreshes regularly so that the user can see the available space online as
    /// files are manipulated.
    /// </summary>
    class CapacityPage : DisplayPage
    {
        /// <summary>
        /// Decimal units (1000, not 1024), so that sizes match drive-label capacities.
        /// </summary>
        public static double ONE_KB = 1000;
        public static double ONE_MB = (ONE_KB * ONE_KB);
        public static double ONE_GB = (ONE_MB * ONE_KB);
        public static double ONE_TB = (ONE_GB * ONE_KB);

        /// <summary>
        /// object holds a dictionary from key to const strings to display.
        /// </summary>
        protected DisplayStringList DisplayStrings;
        /// <summary>
        /// Available space folds in this PC /data
        /// </summary>
        protected Int64 freeSpace;
        /// <summary>
        /// Constructor for CapacityPage.
        /// </summary>
        public CapacityPage()
            : base("CapacityPage", new string[0])
        {
            DisplayStrings = DisplayStringList.GetInstance();
            freeSpace = 0;
        }

        /// <summary>
        /// called when entered this page.
        /// </summary>
        /// <returns></returns>
        public override bool OnEnter()
        {
            // set available space sometime impossible to a big enough value, so that old value can be cleared
            freeSpace = long.MaxValue;
            return base.OnEnter();
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        /// <summary>
        /// Display default page, to display Fisrt line and second line on LCD
        /// </summary>
        protected override void DisplayDefault()
        {
            List<string> strings = new List<string>();
            strings.Add(DisplayStrings.Line("AvailCapacity", 0));
            strings.Add(FormatAvailableSpace());
            SendToController(strings);
        }

        /// <summary>
        /// Formats the amount of available space in a string.
        /// </summary>
        /// <returns>A string representing the available space in the form 000 TB.</returns>
        protected string FormatAvailableSpace()
        {
            string fs = "";

            if (freeSpace == Int64.MaxValue)
            {
                fs = "?";
            }
            else
            {
                double fsTotal = freeSpace;
                string suffix = "TB";

                // format string to make sure it is short enough to fit into an LCD.
                if (fsTotal > ONE_TB)
                {
                    fsTotal = fsTotal / ONE_TB;
                    suffix = "TB";
                }
                else if (fsTotal > ONE_GB)
                {
                    fsTotal = fsTotal / ONE_GB;
                    suffix = "GB";
                }
                else if (fsTotal > ONE_MB)
                {
                    fsTotal = fsTotal / ONE_MB;
                    suffix = "MB";
                }
                else if (fsTotal > ONE_KB)
                {
                    fsTotal = fsTotal / ONE_KB;
                    suffix = "KB";
                }
                else
                {
                    // 1000 bytes or less is shown as 0.00 B.
                    fsTotal = 0;
                    suffix = "B";
                }

                // The digits shrink as the value grows so the width stays about the same: 1.2345
                // gives "1.23", 12.345 gives "12.3", 123.4 gives "123".
                if (fsTotal < 10)
                {
                    fs = string.Format("{0:0.00} {1}", fsTotal, suffix);
                }
                else if (fsTotal < 100)
                {
                    fs = string.Format("{0:00.0} {1}", fsTotal, suffix);
                }
                else
                {
                    fs = string.Format("{0:000} {1}", fsTotal, suffix);
                }
            }
            return fs;
        }
    }
}
