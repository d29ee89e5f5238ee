/*
 * A page with two buttons that report the user's choice to subscribers: the first raises Continue
 * and the second raises Cancel, each wrapped in an ActionEventArgs with the page as sender.
 * Subscribers are kept in one combined delegate that AddHandler and RemoveHandler update without
 * locks.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    public sealed partial class ActionPage : Page, ISubscribable
    {
        /// <summary>
        /// Combined delegate of all subscribers; null when none are attached.
        /// </summary>
        private EventHandler<ActionEventArgs> notifyNavigate;

        public ActionPage()
        {
            InitializeComponent();
        }

        public void AddHandler(EventHandler<ActionEventArgs> handler)
        {
            // Combines onto a snapshot, then swaps only if the field still holds that snapshot,
            // retrying otherwise so a concurrent add or remove is not lost.
            EventHandler<ActionEventArgs> snapshot;
            do
            {
                snapshot = notifyNavigate;
            }
            while (Interlocked.CompareExchange(ref notifyNavigate, (EventHandler<ActionEventArgs>)Delegate.Combine(snapshot, handler), snapshot) != snapshot);
        }

        public void RemoveHandler(EventHandler<ActionEventArgs> handler)
        {
            EventHandler<ActionEventArgs> snapshot;
            do
            {
                // Removing a handler that was never added leaves the delegate unchanged, so the
                // exchange succeeds at once.
                snapshot = notifyNavigate;
            }
            while (Interlocked.CompareExchange(ref notifyNavigate, (EventHandler<ActionEventArgs>)Delegate.Remove(snapshot, handler), snapshot) != snapshot);
        }

        public bool CanLeave()
        {
            // Leaving this page is never blocked.
            return true;
        }

        private void RaiseAction(ButtonAction action)
        {
            if (notifyNavigate != null)
            {
                var args = new ActionEventArgs();
                args.SetAction(action);
                notifyNavigate.Invoke(this, args);
            }
        }

        private void FirstButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseAction(ButtonAction.Continue);
        }

        private void SecondButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseAction(ButtonAction.Cancel);
        }
    }
}
