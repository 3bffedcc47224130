/*
 * A string-keyed event bus. The non-generic class and the generic classes for one to four
 * arguments all use DispatcherInternal's single event table, so each event name holds one
 * multicast delegate of one signature. Add and remove run a DispatcherInternal hook and then
 * combine or split the delegate stored under the name. Broadcast runs its hook, invokes the stored
 * delegate if the name is present, and throws when the stored delegate is not of the expected
 * callback type.
 */
using System;
using System.Collections.Generic;

public static class Dispatcher
{
    /// <summary>
    /// This is the same dictionary object as DispatcherInternal.eventTable, read when the class is
    /// initialized, and every Dispatcher class reads and writes it.
    /// </summary>
    private static Dictionary<string, Delegate> eventTable = DispatcherInternal.eventTable;

    public static void AddListener(string eventType, Callback handler)
    {
        // The indexer read on the next line throws KeyNotFoundException for an unknown name, so
        // the entry must exist by the time that line runs.
        DispatcherInternal.OnListenerAdding(eventType, handler);
        // The cast throws InvalidCastException if the entry holds another delegate type. A null
        // entry casts without error, and null plus handler gives just handler.
        eventTable[eventType] = (Callback)eventTable[eventType] + handler;
    }

    public static void RemoveListener(string eventType, Callback handler)
    {
        DispatcherInternal.OnListenerRemoving(eventType, handler);
        // Subtracting removes the last matching occurrence of handler. Removing the only listener
        // leaves null stored under the name, and removing one that was never added leaves the
        // entry unchanged.
        eventTable[eventType] = (Callback)eventTable[eventType] - handler;
        // This runs after the entry is rewritten, so the hook sees the shortened delegate.
        DispatcherInternal.OnListenerRemoved(eventType);
    }

    public static void Broadcast(string eventType)
    {
        Broadcast(eventType, DispatcherInternal.kDefaultMode);
    }

    public static void Broadcast(string eventType, DispatchMode mode)
    {
        DispatcherInternal.OnBroadcasting(eventType, mode);
        Delegate d;
        // An unknown name does nothing here. If the entry exists but holds null, the as-cast
        // yields null and the same signature exception below is thrown.
        if (eventTable.TryGetValue(eventType, out d))
        {
            Callback callback = d as Callback;
            if (callback != null)
            {
                // Listeners run in the order they were added, and an exception stops the rest. A
                // listener that unsubscribes during the call, as Candy.KillMe does, does not
                // change this invocation because delegates are immutable.
                callback();
            }
            else
            {
                throw DispatcherInternal.CreateBroadcastSignatureException(eventType);
            }
        }
    }
}

// One argument

public static class Dispatcher<T>
{
    /// <summary>
    /// Each closed generic type has its own static field, but every copy refers to the one shared
    /// table, so all arities and type arguments share one namespace of event names.
    /// </summary>
    private static Dictionary<string, Delegate> eventTable = DispatcherInternal.eventTable;

    public static void AddListener(string eventType, Callback<T> handler)
    {
        DispatcherInternal.OnListenerAdding(eventType, handler);
        // If the name was registered through another arity or type argument, this cast throws,
        // which keeps one signature per name.
        eventTable[eventType] = (Callback<T>)eventTable[eventType] + handler;
    }

    public static void RemoveListener(string eventType, Callback<T> handler)
    {
        DispatcherInternal.OnListenerRemoving(eventType, handler);
        eventTable[eventType] = (Callback<T>)eventTable[eventType] - handler;
        DispatcherInternal.OnListenerRemoved(eventType);
    }

    public static void Broadcast(string eventType, T arg1)
    {
        Broadcast(eventType, arg1, DispatcherInternal.kDefaultMode);
    }

    public static void Broadcast(string eventType, T arg1, DispatchMode mode)
    {
        DispatcherInternal.OnBroadcasting(eventType, mode);
        Delegate d;
        if (eventTable.TryGetValue(eventType, out d))
        {
            Callback<T> callback = d as Callback<T>;
            if (callback != null)
            {
                callback(arg1);
            }
            else
            {
                throw DispatcherInternal.CreateBroadcastSignatureException(eventType);
            }
        }
    }
}

// Two arguments

public static class Dispatcher<T, U>
{
    private static Dictionary<string, Delegate> eventTable = DispatcherInternal.eventTable;

    public static void AddListener(string eventType, Callback<T, U> handler)
    {
        DispatcherInternal.OnListenerAdding(eventType, handler);
        eventTable[eventType] = (Callback<T, U>)eventTable[eventType] + handler;
    }

    public static void RemoveListener(string eventType, Callback<T, U> handler)
    {
        DispatcherInternal.OnListenerRemoving(eventType, handler);
        eventTable[eventType] = (Callback<T, U>)eventTable[eventType] - handler;
        DispatcherInternal.OnListenerRemoved(eventType);
    }

    public static void Broadcast(string eventType, T arg1, U arg2)
    {
        Broadcast(eventType, arg1, arg2, DispatcherInternal.kDefaultMode);
    }

    public static void Broadcast(string eventType, T arg1, U arg2, DispatchMode mode)
    {
        DispatcherInternal.OnBroadcasting(eventType, mode);
        Delegate d;
        if (eventTable.TryGetValue(eventType, out d))
        {
            Callback<T, U> callback = d as Callback<T, U>;
            if (callback != null)
            {
                callback(arg1, arg2);
            }
            else
            {
                throw DispatcherInternal.CreateBroadcastSignatureException(eventType);
            }
        }
    }
}

// Three arguments

public static class Dispatcher<T, U, V>
{
    private static Dictionary<string, Delegate> eventTable = DispatcherInternal.eventTable;

    public static void AddListener(string eventType, Callback<T, U, V> handler)
    {
        DispatcherInternal.OnListenerAdding(eventType, handler);
        eventTable[eventType] = (Callback<T, U, V>)eventTable[eventType] + handler;
    }

    public static void RemoveListener(string eventType, Callback<T, U, V> handler)
    {
        DispatcherInternal.OnListenerRemoving(eventType, handler);
        eventTable[eventType] = (Callback<T, U, V>)eventTable[eventType] - handler;
        DispatcherInternal.OnListenerRemoved(eventType);
    }

    public static void Broadcast(string eventType, T arg1, U arg2, V arg3)
    {
        Broadcast(eventType, arg1, arg2, arg3, DispatcherInternal.kDefaultMode);
    }

    public static void Broadcast(string eventType, T arg1, U arg2, V arg3, DispatchMode mode)
    {
        DispatcherInternal.OnBroadcasting(eventType, mode);
        Delegate d;
        if (eventTable.TryGetValue(eventType, out d))
        {
            Callback<T, U, V> callback = d as Callback<T, U, V>;
            if (callback != null)
            {
                callback(arg1, arg2, arg3);
            }
            else
            {
                throw DispatcherInternal.CreateBroadcastSignatureException(eventType);
            }
        }
    }
}

// Four arguments

public static class Dispatcher<T, U, V, W>
{
    private static Dictionary<string, Delegate> eventTable = DispatcherInternal.eventTable;

    public static void AddListener(string eventType, Callback<T, U, V, W> handler)
    {
        DispatcherInternal.OnListenerAdding(eventType, handler);
        eventTable[eventType] = (Callback<T, U, V, W>)eventTable[eventType] + handler;
    }

    public static void RemoveListener(string eventType, Callback<T, U, V, W> handler)
    {
        DispatcherInternal.OnListenerRemoving(eventType, handler);
        eventTable[eventType] = (Callback<T, U, V, W>)eventTable[eventType] - handler;
        DispatcherInternal.OnListenerRemoved(eventType);
    }

    public static void Broadcast(string eventType, T arg1, U arg2, V arg3, W arg4)
    {
        Broadcast(eventType, arg1, arg2, arg3, arg4, DispatcherInternal.kDefaultMode);
    }

    public static void Broadcast(string eventType, T arg1, U arg2, V arg3, W arg4, DispatchMode mode)
    {
        DispatcherInternal.OnBroadcasting(eventType, mode);
        Delegate d;
        if (eventTable.TryGetValue(eventType, out d))
        {
            Callback<T, U, V, W> callback = d as Callback<T, U, V, W>;
            if (callback != null)
            {
                callback(arg1, arg2, arg3, arg4);
            }
            else
            {
                throw DispatcherInternal.CreateBroadcastSignatureException(eventType);
            }
        }
    }
}
