/*
 * Attached Command property that lets XAML bind an ICommand to any Selector: setting it hooks
 * SelectionChanged, and each selection change executes the bound command with the new
 * SelectedItem.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;


namespace BSSDashboard
{
    public class SelectionChangedBehavior
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(SelectionChangedBehavior),
            new PropertyMetadata(PropertyChangedCallback));

        public static void PropertyChangedCallback(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            // Elements that are not Selectors accept the property but never run the command.
            Selector selectionChangedElement = depObj as Selector;
            if (selectionChangedElement != null)
            {
                // The static handler reads the command from the sender each time the event fires,
                // so it uses the current value.
                selectionChangedElement.SelectionChanged += new SelectionChangedEventHandler(SelectionChanged);
            }
        }

        public static ICommand GetCommand(UIElement element)
        {
            return element.GetValue(CommandProperty) as ICommand;
        }

        public static void SetCommand(UIElement element, ICommand command)
        {
            element.SetValue(CommandProperty, command);
        }

        private static void SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            var senderAsSelector = sender as Selector;
            if (senderAsSelector != null)
            {
                var boundCommand = senderAsSelector.GetValue(CommandProperty) as ICommand;
                if (boundCommand != null)
                {
                    // SelectedItem can be null, e.g. when the selection is cleared, and is passed
                    // on as is.
                    boundCommand.Execute(senderAsSelector.SelectedItem);
                }
            }
        }
    }
}
