/*
 * Base for bindable models. OnPropertyChanged copies the event delegate to a local before its null
 * test, so a handler removed between the test and the call cannot cause a null invocation.
 */
using System.ComponentModel;

namespace BSSDashboard
{
    public class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = PropertyChanged;

            if (propertyChanged != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                propertyChanged(this, e);
            }
        }
    }
}
