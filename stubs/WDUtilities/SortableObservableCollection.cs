// Stand-in for the maker's shared utility library (WDUtilities.SortableObservableCollection<T>):
// an ObservableCollection that the dashboard fills from a query with AddRange.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace WDUtilities
{
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Appends the items in their order; each one raises its own change notification.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                Add(item);
            }
        }
    }
}
