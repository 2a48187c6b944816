/*
 * Keeps an observable list of activity rows that mirrors App.ActivityInfo.Activities. The
 * constructor subscribes to App.ActivityInfo.InfoChanged. Each change event queues LoadItems on
 * the application dispatcher, so the rebuild runs on the UI thread rather than on the thread that
 * raised the event. LoadItems turns every activity into an ActivityInfoItem, converting its start
 * time to text, and then swaps in the new collection.
 */
using WDUtilities;
using System.Collections.ObjectModel;
using System.Windows;

using VelteDor;

namespace BSSDashboard
{
    public class ActivityListViewModel : ViewModelBase
    {
        #region public members
        private ObservableCollection<ActivityInfoItem> _Items = new ObservableCollection<ActivityInfoItem>();

        public ObservableCollection<ActivityInfoItem> ActivityListItems
        {
            get
            {
                return _Items;
            }

            set
            {
                _Items = value;
                OnPropertyChanged("ActivityListItems");
            }
        }

        #endregion
        
        public  ActivityListViewModel()
        {
            App.ActivityInfo.InfoChanged += InfoChanged;
        }

        private void LoadItems()
        {
            // Clearing first means that when Activities is null the list ends up empty instead of
            // keeping the old rows.
            ActivityListItems.Clear();

            if (App.ActivityInfo.Activities != null)
            {
                ObservableCollection<ActivityInfoItem> newitems = new ObservableCollection<ActivityInfoItem>();
                foreach (ActivityJobInfo activity in App.ActivityInfo.Activities)
                {
                    ActivityInfoItem item = new ActivityInfoItem(activity.EventID, activity.Description, activity.StartTime.ToString());
                    newitems.Add(item);
                }
                // Assigning a whole new collection raises a change for ActivityListItems, so
                // bindings switch to the new instance.
                ActivityListItems = newitems;
            }
        }

        private void InfoChanged(object sender, VelteTec.BaseInfoChangeEventArgs e)
        {
            SimpleDelegate myDelegate = delegate()
                                            {
                                                LoadItems();
                                            };
            App.Instance.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, myDelegate);
        }

    }
}
