using System;
using System.ComponentModel;

namespace BSSDashboard
{
    /// <summary>
    /// Base of the view models: property change notification, and a closing request that the
    /// owning dialog answers by closing itself.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event EventHandler ClosingRequest;

        protected void OnClosingRequest()
        {
            EventHandler handler = ClosingRequest;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
