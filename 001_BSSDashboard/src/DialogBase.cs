/*
 * Base window for the app's dialogs: each is owned by and centred over the main window, can be
 * dragged by holding the left mouse button anywhere on it, and raises property-change
 * notifications for bindings.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;


namespace BSSDashboard
{
    public class DialogBase : Window, INotifyPropertyChanged
    {
        public DialogBase()
        {
            MouseLeftButtonDown += OnMouseLeftButtonDown;
            this.Owner = Application.Current.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        /// <summary> On mouse left button down</summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the event to a local keeps the null check and the call on the same handler
            // list.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
