using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

public class WeakEventBase
{
    /// <summary>
    /// Optional global filter. When it is set and returns false, Raise skips that target.
    /// </summary>
    public static Func<object, bool> IsTargetValidExternal;
}
/// <summary>
/// This very basic implementation of weak event raises events in O(n) for number of subscribers.
/// So use subscription only for UI and similar stuff that is not updated in runtime.
/// Also, to save memory, this aproach assume, that event observers only hold weak references,
/// and will not try to remove them when dead (automatically) or at all.
/// </summary>
public sealed class WeakEvent<TArg> : WeakEventBase
{
    private struct EventEntry
    {
        public readonly MethodInfo TargetMethod;
        public readonly WeakReference TargetReference;

        public EventEntry(MethodInfo targetMethod, WeakReference targetReference)
        {
            TargetMethod = targetMethod;
            TargetReference = targetReference;
        }
    }

    public delegate void EventDelegate(TArg arg);
    private readonly List<EventEntry> eventEntries = new List<EventEntry>();

    public void Add(EventDelegate eh)
    {
        if (eh != null)
        {
            var d = eh as Delegate;
            // Closures compile to generated classes that only the delegate references, so a weak
            // reference to one would die at once.
            if (d.Method.DeclaringType.GetCustomAttributes(typeof(CompilerGeneratedAttribute), false).Length > 0)
                throw new ArgumentException("Cannot create weak event to anonymous method with closure.");

            // Dead entries are purged only when the list is full, before it would grow.
            if (eventEntries.Count == eventEntries.Capacity)
                //clean up old entries before allocating more space.
                RemoveDeadEntries();
            // Static handlers have no target. They are stored with a null reference and are never
            // treated as dead.
            WeakReference wr = d.Target != null ? new WeakReference(d.Target) : null;
            eventEntries.Add(new EventEntry(d.Method, wr));
        }
    }

    private void RemoveDeadEntries()
    {
        eventEntries.RemoveAll(ee => ee.TargetReference != null && !ee.TargetReference.IsAlive);
    }

    public void Remove(EventDelegate eh)
    {
        if (eh != null)
        {
            var d = eh as Delegate;
            // Walks backwards so RemoveAt does not shift unvisited entries. Dead entries found on
            // the way are dropped, and only the first match is removed.
            for (int i = eventEntries.Count - 1; i >= 0; i--)
            {
                var entry = eventEntries[i];
                if (entry.TargetReference != null)
                {
                    var t = entry.TargetReference.Target;
                    if (t == null)
                    {
                        //stale reference, remove this entry.
                        eventEntries.RemoveAt(i);
                        continue;
                    }
                    if (t == d.Target && entry.TargetMethod == d.Method)
                    {
                        eventEntries.RemoveAt(i);
                        return;
                    }
                }
                else
                {
                    if (d.Target == null && entry.TargetMethod == d.Method)
                    {
                        eventEntries.RemoveAt(i);
                        return;
                    }
                }
            }
        }
    }

    public void Raise(TArg arg)
    {
        bool hasDead = false;
        var args = new object[] {arg};
        // Iterates a copy, so handlers may add or remove subscribers during Raise.
        foreach (var entry in eventEntries.ToArray())
        {
            WeakReference wr = entry.TargetReference;
            if (wr != null)
            {
                object t = wr.Target;
                if (t != null)
                {
                    if (IsTargetValid(t))
                    {
                        // Invoked through reflection, so a handler exception arrives wrapped in
                        // TargetInvocationException.
                        entry.TargetMethod.Invoke(t, args);
                    }
                }
                else
                {
                    hasDead = true;
                }
            }
            else
            {
                entry.TargetMethod.Invoke(null, args);
            }
        }
        // Dead entries are purged after the loop, not during it.
        if (hasDead) RemoveDeadEntries();
    }

    public static bool IsTargetValid(object target)
    {
        if (IsTargetValidExternal != null && !IsTargetValidExternal(target))
            return false;
        return true;
    }
}
