using System;

namespace Views
{
    // The wizard subscribes to its pages through ISubscribable (AddHandler, and HasHandlers for
    // "the page lets the wizard go on"); each page's own form of these members stands behind it.
    public sealed partial class ActionPage
    {
        bool ISubscribable.HasHandlers() => CanLeave();
    }

    public sealed partial class ExceptionPage
    {
        void ISubscribable.AddHandler(EventHandler<ActionEventArgs> handler) => ActionSelected += handler;

        void ISubscribable.RemoveHandler(EventHandler<ActionEventArgs> handler) => ActionSelected -= handler;

        bool ISubscribable.HasHandlers() => true;
    }

    public sealed partial class NavigationPage
    {
        void ISubscribable.AddHandler(EventHandler<ActionEventArgs> handler) => AddHandler(handler);

        bool ISubscribable.HasHandlers() => CanLeave();
    }
}
