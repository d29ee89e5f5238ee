/*
 * Page with three buttons, each reporting a ButtonAction to subscribers added through AddHandler;
 * CanLeave never blocks navigating away.
 */
using System;

using System.Windows;

using System.Windows.Controls;









namespace Views
{
    public sealed partial class NavigationPage : Page, ISubscribable
    {
        public NavigationPage()
        {

            this.InitializeComponent();

        }



        /// <summary>
        /// Private event, reachable from outside only through AddHandler and RemoveHandler.
        /// </summary>
        event EventHandler<ActionEventArgs> ActionSelected;



        public void AddHandler(EventHandler<ActionEventArgs> value) =>

            ActionSelected += value;



        public void RemoveHandler(EventHandler<ActionEventArgs> value) =>

            ActionSelected -= value;



        public bool CanLeave() => true;



        void RaiseAction(ButtonAction step)
        {

            // Args are built only when someone listens; with no subscribers a click does nothing.
            if (ActionSelected != null)
            {

                var args = new ActionEventArgs();

                args.SetAction(step);

                ActionSelected(

                    this,

                    args);

            }

        }



        /// <summary>
        /// The main button reports Primary, the first option Secondary and the second option None.
        /// </summary>
        void OnButtonClick(object sender, RoutedEventArgs e)

        {

            RaiseAction(ButtonAction.Primary);

        }



        void OnFirstOptionClick(object sender, RoutedEventArgs e)

        {

            RaiseAction(ButtonAction.Secondary);

        }



        void OnSecondOptionClick(object sender, RoutedEventArgs e)

        {

            RaiseAction(ButtonAction.None);

        }

    }

}
