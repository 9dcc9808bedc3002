/*
 * Names a window by scene and object, joined in Path as "Scene/Object".
 */
using UnityEngine;
using System;

public struct WindowDesc
{
    public string Path
    {
        get
        {
            return SceneName + "/" + ObjName;
        }
        set
        {
            // The value must contain a '/'; "A/B/C" yields SceneName A and ObjName B.
            string[] parts = value.Split('/');
            SceneName = parts[0];
            ObjName = parts[1];
        }
    }

    public string SceneName
    {
        get;
        set;
    }
    public string ObjName
    {
        get;
        set;
    }
    public bool Async
    {
        get;
        set;
    }
}
