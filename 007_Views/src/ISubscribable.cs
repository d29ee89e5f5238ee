/*
 * Contract for adding and removing ActionEventArgs handlers and checking whether any exist.
 */
using System;

internal interface ISubscribable
{
    void AddHandler(EventHandler<ActionEventArgs> handler);

    void RemoveHandler(EventHandler<ActionEventArgs> handler);

    bool HasHandlers();
}
