/*
 * Attached boolean property that, set to true on a Button, makes each click open that button's
 * context menu directly below it; setting it back to false detaches the click handler. Targets
 * that are not buttons are ignored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace MidaRo.FrontEnd.Common
{
    public class DropDownExtender
    {
        /// <summary>
        /// Defaults to false, and its change callback wires or unwires the click handler.
        /// </summary>
        public static readonly System.Windows.DependencyProperty DropDownMenuOnClickProperty = System.Windows.DependencyProperty.RegisterAttached("DropDownMenuOnClick", typeof(bool), typeof(DropDownExtender), new UIPropertyMetadata(false, OnDropDownMenuOnClickChanged));

        public static bool GetDropDownMenuOnClick(DependencyObject obj)
        {
            return (bool)obj.GetValue(DropDownMenuOnClickProperty);
        }

        public static void SetDropDownMenuOnClick(DependencyObject obj, bool value)
        {
            obj.SetValue(DropDownMenuOnClickProperty, value);
        }

        public static void OnDropDownMenuOnClickChanged(DependencyObject sender,
                                        DependencyPropertyChangedEventArgs args)
        {
            Button button = sender as Button;
            if (button != null)
            {
                // The callback runs only when the value actually changes, so each switch to true
                // adds one handler and the next false removes it.
                if ((bool)args.NewValue)
                {
                    button.Click += Button_Click;
                }
                else
                {
                    button.Click -= Button_Click;
                }
            }
        }

        private static void Button_Click(object sender, RoutedEventArgs e)
        {
            // Only buttons are given this handler, so sender is a Button here.
            Button button = (Button)sender;

            if (button.ContextMenu != null)
            {
                // Anchor and placement are set before opening so the menu appears under the button
                // rather than at the mouse pointer.
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.Placement = PlacementMode.Bottom;
                button.ContextMenu.IsOpen = true;
            }
        }
    }
}
