/*
 * The event table that every Dispatcher shares, and the checks that each of them runs before it
 * adds, removes or broadcasts. An event's entry holds listeners of one delegate type; it is made
 * by the first listener and dropped with the last one.
 */
using System;
using System.Collections.Generic;

public enum DispatchMode
{
    DONT_REQUIRE_LISTENER,
    REQUIRE_LISTENER,
}

public static class DispatcherInternal
{
    public static Dictionary<string, Delegate> eventTable = new Dictionary<string, Delegate>();

    public const DispatchMode kDefaultMode = DispatchMode.DONT_REQUIRE_LISTENER;

    public static void OnListenerAdding(string eventType, Delegate listenerBeingAdded)
    {
        Delegate d;
        if (!eventTable.TryGetValue(eventType, out d))
            eventTable.Add(eventType, null);
        else if (d != null && d.GetType() != listenerBeingAdded.GetType())
            throw new InvalidOperationException("Listener of type " + listenerBeingAdded.GetType().Name
                + " cannot be added to event " + eventType + ", whose listeners are of type " + d.GetType().Name);
    }

    public static void OnListenerRemoving(string eventType, Delegate listenerBeingRemoved)
    {
        Delegate d;
        if (!eventTable.TryGetValue(eventType, out d) || d == null)
            throw new InvalidOperationException("Event " + eventType + " has no listener to remove");
        if (d.GetType() != listenerBeingRemoved.GetType())
            throw new InvalidOperationException("Listener of type " + listenerBeingRemoved.GetType().Name
                + " cannot be removed from event " + eventType + ", whose listeners are of type " + d.GetType().Name);
    }

    public static void OnListenerRemoved(string eventType)
    {
        if (eventTable[eventType] == null)
            eventTable.Remove(eventType);
    }

    public static void OnBroadcasting(string eventType, DispatchMode mode)
    {
        if (mode == DispatchMode.REQUIRE_LISTENER && !eventTable.ContainsKey(eventType))
            throw new InvalidOperationException("Event " + eventType + " was broadcast with no listener");
    }

    public static Exception CreateBroadcastSignatureException(string eventType)
    {
        return new InvalidOperationException("Event " + eventType + " was broadcast with arguments that its listeners do not take");
    }
}
