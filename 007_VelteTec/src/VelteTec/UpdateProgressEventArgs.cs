/*
 * Carries update progress at two levels to event handlers. The item fields give the position,
 * total and result of the current item, and the sub-item fields do the same within that item. A
 * status text comes with them, and the constructor copies each argument into its matching
 * property.
 */
using System;
using WDUpdateService;

namespace VelteTec
{
    public class UpdateProgressEventArgs : EventArgs
    {
        public int itemIndex { get; set; }
        public int itemCount { get; set; }
        public UpdateResult itemResult { get; set; }
        public int subItemIndex { get; set; }
        public int subItemCount { get; set; }
        public UpdateResult subItemResult { get; set; }
        public string statusString { get; set; }

        public UpdateProgressEventArgs(int itemIndex_, int itemCount_, UpdateResult itemResult_, int subItemIndex_, int subItemCount_, UpdateResult subItemResult_, string statusString_)
        {
            itemIndex = itemIndex_;
            itemCount = itemCount_;
            itemResult = itemResult_;
            subItemIndex = subItemIndex_;
            subItemCount = subItemCount_;
            subItemResult = subItemResult_;
            statusString = statusString_;
        }
    }
}
