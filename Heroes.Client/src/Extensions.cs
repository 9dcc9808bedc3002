/*
 * Transform and GameObject helpers for finding descendants by name, creating them when they are
 * missing, and looking up or adding components.
 */
using UnityEngine;

public static class Extensions
{
    /// <summary>
    /// Searches depth-first: each child is compared before its own subtree is searched, and the
    /// first match at any depth is returned. The starting transform itself is never compared.
    /// </summary>
    public static Transform FindRec(this Transform t, string name)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            var child = t.GetChild(i);
            if (child.gameObject.name == name)
            {
                return child;
            }

            var childChild = FindRec(child, name);
            if (childChild != null)
            {
                return childChild;
            }
        }

        return null;
    }

    public static Transform ForceFindRec(this Transform t, string name)
    {
        var res = t.FindRec(name);
        if (res == null)
        {
            // A missing child is created as an empty object and parented directly under t, even if
            // the name was expected deeper down.
            res = new GameObject(name).transform;
            res.parent = t;
        }

        return res;
    }

    public static T GetComponentInParentEx<T>(this GameObject t) where T : Component
    {
        // Checks the object itself first and then each ancestor up to the root, returning the
        // nearest match or null.
        for (var tr = t.transform; tr != null; tr = tr.parent)
        {
            var res = tr.gameObject.GetComponent<T>();
            if (res)
            {
                return res;
            }
        }
        return null;
    }

    public static T RequireComponent<T>(this GameObject obj) where T : Component
    {
        T res = obj.GetComponent<T>();
        if (res == null)
        {
            // A component is added only when none of type T is found.
            res = obj.AddComponent<T>();
        }
        return res;
    }
}
