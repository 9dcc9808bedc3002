/*
 * Static helpers for finding transforms, vector geometry, time formatting and resource loading.
 * LoadResource reads GameEngine.ResourcesSize, so it needs the engine initialized. DeltaTime is
 * the frame step GuiTransitionState animates with.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Heroes.Common;
using Heroes.Library; 
using System.Linq;

public class MyTools
{
    void Start()
    {    
        
    }

    void Update()
    {
        
    }
    
    /// <summary>
    /// Searches depth-first: each child is checked, then its whole subtree, before the next
    /// sibling. Returns the first match or null.
    /// </summary>
    public static Transform FindChildRec(Transform parent, string name)
    {
        for (int i = 0; i < parent.childCount; ++i)
        {
            var child = parent.GetChild(i);
            if (child.name == name) return child;
            child = FindChildRec(child, name);
            if (child) return child;
        }
        return null;
    }

    public static float DistanceToLine(Vector3 p0, Vector3 p1, Vector3 point)
    {
        // Projects point onto segment p0-p1; a projection at or before p0, or past p1, uses that
        // endpoint. For example, p0 (0,0,0), p1 (10,0,0), point (4,3,0) gives c1 40, c2 100, b
        // 0.4, foot (4,0,0), distance 3.
        Vector3 v = p1 - p0;
        Vector3 w = point - p0;
        float c1 = Vector3.Dot(w, v); 
        if ( c1 <= 0 ) 
            return Vector3.Distance(point, p0);
        float c2 = Vector3.Dot(v, v);
        if ( c2 <= c1 ) 
            return Vector3.Distance(point, p1);
        float b = c1 / c2;
        Vector3 Pb = p0 + b * v;
        return Vector3.Distance(point, Pb); 
    }

	static public float AngleSigned(Vector3 v1, Vector3 v2, Vector3 n)
	{
		// Returns the angle from v1 to v2 in degrees, between -180 and 180. The sign depends on
		// which side of n the cross product falls.
		return Mathf.Atan2(Vector3.Dot(n, Vector3.Cross(v1, v2)), Vector3.Dot(v1, v2)) * Mathf.Rad2Deg;
	}

    static public bool IsCollinear(Vector3 v1, Vector3 v2)
    {
        // Checks that the absolute dot product is about 1, which means parallel only when both
        // vectors have unit length.
        return Mathf.Approximately(Mathf.Abs(Vector3.Dot(v1, v2)), 1.0f);
    }

	static public float ClampAngle(float angle, float min, float max)
	{
		// Shifts the angle by at most one turn, then clamps; for example, -370 becomes -10 before
		// clamping.
		if (angle < -360)
		angle += 360;
		if (angle > 360)
		angle -= 360;
		return Mathf.Clamp(angle, min, max);
	}

	public static float DeltaTime 
    { 
		get 
    { 
			// Reports 0 until the level has run for 1.1 times maximumDeltaTime, so the long frames
			// right after a level load give no animation step.
			return Time.timeSinceLevelLoad < Time.maximumDeltaTime*1.1f ? 0 :  Time.deltaTime;
  } 
}

    public static string TimeToString(float time, bool miliseconds)
    {
        // For example, 125.37 gives 2 minutes, 5 seconds and 37 hundredths, shown as 02:05:37.
        var mins = Mathf.FloorToInt(time / 60.0f);
        var secs = Mathf.Max(0, Mathf.FloorToInt(time - (float)mins * 60.0f));
        string timeStr = mins.ToString("00") + ":" + secs.ToString("00");
        if (miliseconds)
        {
            var ms = Mathf.Clamp(Mathf.RoundToInt((time - (float)mins * 60.0f - (float)secs) * 100), 0, 99);
            timeStr += ":" + ms.ToString("00");
        }
        return timeStr;
    }

    public static Font LoadFont(string name)
    {
        return LoadResource(name, typeof(Font)) as Font;
    }

    public static UnityEngine.Object LoadResource(string name, System.Type type)
    {
        // Looks first under a folder named after the resources size, such as 1920x1080/name, then
        // falls back to the plain name.
        var res = GameEngine.ResourcesSize.width.ToString() + "x" + GameEngine.ResourcesSize.height.ToString();
        UnityEngine.Object prefab = null;
        prefab = AssetLoader.LoadAsset(res + "/" + name, type);
        if(prefab == null)
        {
            prefab = AssetLoader.LoadAsset(name, type);
        }
        return prefab;
    }

    static List<AudioClip> _audioResCache = new List<AudioClip>();
    public static void CacheAudio(string name)
    {
        var res = AssetLoader.LoadAsset(name, typeof(AudioClip)) as AudioClip;

        // The static list keeps a reference to every loaded clip, including a null result.
        _audioResCache.Add(res);
    }

    public static void PlayButtonSound()
    {
        GameEngine.SoundManager.PlaySound("click_button");
    }
}
