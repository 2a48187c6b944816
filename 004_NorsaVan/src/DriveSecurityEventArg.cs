/*
 * Event data saying whether drive security is enabled, with per-drive security info; the
 * constructor starts it at false with an empty list.
 */
using System;
using System.Collections.Generic;

namespace NorsaVan
{
    public class DriveSecurityEventArg: EventArgs
    {
        public DriveSecurityEventArg()
        {
            driveSecurityEnabled = false;
            securities = new List<DriveSecurityInfo>();
        }

        public bool driveSecurityEnabled { get; set; }

        public List<DriveSecurityInfo> securities { get; set; }
    }
}
