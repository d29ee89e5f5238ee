/*
 * Page that turns its three action buttons into one ActionSelected event, so a subscriber learns
 * which choice was made. The first button maps to Yes, the second to No and the third to Abort.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for ExceptionPage.xaml
    /// </summary>
    public sealed partial class ExceptionPage : Page, ISubscribable
    {
        public ExceptionPage()
        {
            this.InitializeComponent();
        }
        
        public event EventHandler<ActionEventArgs> ActionSelected;

        /// <summary>
        /// With no subscribers a click is dropped. Otherwise each click builds a fresh
        /// ActionEventArgs that carries the chosen action.
        /// </summary>
        private void RaiseActionSelected(ButtonAction action)
        {
            if (this.ActionSelected != null)
            {
                var args = new ActionEventArgs();
                args.SetAction(action);
                this.ActionSelected(this, args);
            }
        }

        private void OnFirstActionButtonClick(object sender, RoutedEventArgs e)
        {
            this.RaiseActionSelected(ButtonAction.Yes);
        }

        private void OnSecondActionButtonClick(object sender, RoutedEventArgs e)
        {
            this.RaiseActionSelected(ButtonAction.No);
        }

        private void OnThirdActionButtonClick(object sender, RoutedEventArgs e)
        {
            this.RaiseActionSelected(ButtonAction.Abort);
        }
    }
}
