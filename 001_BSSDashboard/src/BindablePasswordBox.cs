using System.Windows;
using System.Windows.Controls;

namespace BSSDashboard
{
    /// <summary>
    /// A PasswordBox whose Password can be bound (PasswordBox.Password is not a dependency
    /// property). Typing updates the bound value; a new bound value is shown in the box.
    /// </summary>
    public class BindablePasswordBox : Decorator
    {
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password", typeof(string), typeof(BindablePasswordBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordPropertyChanged));

        private readonly PasswordBox _PasswordBox = new PasswordBox();
        private bool _IsUpdating;

        public BindablePasswordBox()
        {
            Child = _PasswordBox;
            _PasswordBox.PasswordChanged += (sender, e) =>
            {
                _IsUpdating = true;
                Password = _PasswordBox.Password;
                _IsUpdating = false;
            };
        }

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        private static void OnPasswordPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BindablePasswordBox box = (BindablePasswordBox)d;
            if (!box._IsUpdating)
            {
                box._PasswordBox.Password = (string)e.NewValue ?? string.Empty;
            }
        }
    }
}
