using System;

/// <summary>
/// Very simple wrapper around a weak reference that allows you to test to see if an object has been collected yet or not.
/// http://issues.unity3d.com/issues/il2cpp-weakreference-returns-a-different-object-even-if-it-has-not-been-garbage-collected-at-all-yet
/// </summary>
public class WeakRef<T> : WeakReference
    where T : class
{
    /// <summary>
    /// Starts empty, so Lock returns null.
    /// </summary>
    public WeakRef() : base(null)
    {
    }

    public WeakRef(T obj) : base(obj)
    {
    }

    /// <summary>
    /// Returns null once the target is collected, or if it is not a T.
    /// </summary>
    public new T Lock()
    {
        return Target as T;
    }
}
