/*
 * Immediate-mode GUI helpers built on Unity's GUI class, meant to be called from OnGUI. They share
 * static state: an Enabled flag that turns the Button overloads into inert boxes, and a tracked
 * alpha value. Screen size and the base GUI matrix come from GameEngine, so GameEngine must be
 * initialized before GetScreenRect or SetMatrix run.
 */
using System;
using UnityEngine;
using Heroes.Common;
using Heroes.Library; 
using System.Linq;

public static class GUITools
{
    public static Rect GetScreenRect()
    {
        return new Rect(0f, 0f, GameEngine.ScreenSize.width, GameEngine.ScreenSize.height);

    }

    /// <summary>
    /// Holds the last alpha passed to SetAlpha. GetAlpha returns this value rather than reading
    /// GUI.color, so alpha written directly to GUI.color is not seen here.
    /// </summary>
    private static float _alpha = 1.0f;
    public static void Progress(Rect rc, float progress)
    {
        GUI.Box(rc, string.Empty);
        if (progress > 0)
        {
            GUI.color = Color.green;
            // The filled bar is at least 12 wide so a small non-zero progress stays visible. For
            // example, width 200 and progress 0.02 gives 4, which is raised to 12. Progress is not
            // clamped, so 1.5 draws a 300-wide bar.
            GUI.Box(new Rect(rc.x, rc.y, Mathf.Max(12, rc.width * progress), rc.height), string.Empty);
            GUI.color = Color.white;
        }
    }
    
    private static bool _enabled = true;
    
    public static bool Button(Rect position, Texture image)
    {
        if(_enabled)
        {
            return GUI.Button(position, image);
        }
        else 
        {
            // When disabled, a copy of the style with hover set to normal is drawn as a box. The
            // control still looks like a button but shows no hover and never reports a click.
            var bs = new GUIStyle(GUI.skin.button);
            bs.hover = bs.normal;
            GUI.Box(position, image, bs);
        }
        return false;
    }
    
    public static bool Button(Rect position, string text)
    {
        return GUITools.Button(position, text, GUI.skin.button);
    }

    public static bool Button(Rect position, string text, GUIStyle style)
    {
        if(_enabled)
        {
            return GUI.Button(position, text, style);
        }
        else 
        {
            var bs = new GUIStyle(style);
            bs.hover = bs.normal;
            GUI.Box(position, text, bs);
        }
        return false;
    }

    public static void SetMatrix(Matrix4x4 mat)
    {   
        // The given matrix is applied on top of GameEngine's default matrix rather than replacing
        // it.
        GUI.matrix = GameEngine.DefaultGUIMatrix * mat;
    }

    public static void SetAlpha(float alpha)
    {
        _alpha = alpha;
        // Only alpha changes here, and SetColor keeps the current alpha, so colour and
        // transparency can be set independently.
        GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, alpha);
    }

    public static float GetAlpha()
    {
        return _alpha;   
    }
    
    public static bool Enabled
    {
        get 
        {
            return _enabled;
        }
        set 
        {
            _enabled = value;
        }
    }

    public static void SetColor(Color color)
    {
        GUI.color = new Color(color.r, color.g, color.b, GUI.color.a);
    }

    public static void LineH(float x1, float x2, float y, float weight)
    {
        // The line is an empty box of height weight, centred vertically on y.
        GUI.Box(new Rect(x1, y - weight * 0.5f, x2 - x1, weight), string.Empty);
    }

    public static Matrix4x4 ScaleCC(Rect rc, float scale)
    {
        Vector3 pivot = rc.center;
        // Moves the pivot to the origin, scales x and y, then moves back, so the rect scales about
        // its centre. For example, scale 2 around (50,50) maps (60,50) to (70,50).
        return Matrix4x4.TRS(pivot, Quaternion.identity, new Vector3(scale, scale, 1.0f)) * Matrix4x4.TRS(-pivot, Quaternion.identity, Vector3.one);
    }

    public static void DrawTiled(Rect rect, Texture tex, Vector2 tcOffset)
    {
        GUI.BeginGroup(rect);
        
        int width = Mathf.RoundToInt(rect.width);
        int height = Mathf.RoundToInt(rect.height);
        
        int texWidth = tex.width;
        int texHeight = tex.height;
        
        // The tile size is halved once per masterTextureLimit step. For example, a 256-pixel
        // texture at limit 1 tiles every 128 pixels.
        for (int quality = 0; quality < QualitySettings.masterTextureLimit; quality++)
        {
            texWidth /= 2; texHeight /= 2;
        }
        
        // Every tile uses full 0..1 texture coordinates shifted by tcOffset. Tiles are placed
        // relative to the group, which clips the last row and column to rect.
        Rect tc = new Rect(tcOffset.x, tcOffset.y, 1.0f, 1.0f);
        
        for (int currentHeight = 0; currentHeight < height; currentHeight += texHeight)
        {
            for (int currentWidth = 0; currentWidth < width; currentWidth += texWidth)
            {
                GUI.DrawTextureWithTexCoords(new Rect(currentWidth, currentHeight, texWidth, texHeight), tex, tc);
            }
        }
        
        GUI.EndGroup();
    }
}
