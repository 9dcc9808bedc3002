/*
 * Builds child rects anchored to one of nine points of a source rect, named after the grid in the
 * comment below: top, centre or bottom, and left, centre or right. The x and y offsets push inward
 * from the anchor edges, so for right and bottom anchors positive values move the child left and
 * up.
 */
using UnityEngine;
using Heroes.Library;

public static class RectTools
{
    public static Rect ZeroOrigin(Rect rc)
    {
        return new Rect(0, 0, rc.width, rc.height);
    }
    public static Rect RoundRect(Rect rc)
    {
        // Rounds each component separately, so the rounded right edge can differ from the rounded
        // original right edge.
        return new Rect(Mathf.Round(rc.x), Mathf.Round(rc.y), Mathf.Round(rc.width), Mathf.Round(rc.height));
    }
    /*
     * 
     TL    TC    TR
     
     CL    CC    CR
     
     BL    BC    BR
     
     *
     */

    public static Rect CreateTC(Rect srcRect, float x, float y, float width, float height)
    {
        // The child is centred horizontally. For example, source x 0 and width 100 with child
        // width 20 and x 0 gives x 40.
        return new Rect(srcRect.x + x + (srcRect.width - width) / 2, srcRect.y + y, width, height);
    }

    public static Rect CreateBC(Rect srcRect, float x, float y, float width, float height)
    {
        return new Rect(srcRect.x + x + (srcRect.width - width) / 2, srcRect.y - y + srcRect.height - height, width, height);
    }

    public static Rect CreateTL(Rect srcRect, float x, float y, float width, float height)
    {
        return new Rect(srcRect.x + x, srcRect.y + y, width, height);
    }

    public static Rect CreateBL(Rect srcRect, float x, float y, float width, float height)
    {
        return new Rect(srcRect.x + x, srcRect.y - y + srcRect.height - height, width, height);
    }

    public static Rect CreateBR(Rect srcRect, float x, float y, float width, float height)
    {
        // Here x = src.x + src.width - width - x. For example, source (0,0,100,50) with a 20x10
        // child and offsets 5,5 gives position (75,35).
        return new Rect(srcRect.x - x + srcRect.width - width, srcRect.y - y + srcRect.height - height, width, height);
    }

    public static Rect CreateCC(Rect srcRect, float x, float y, float width, float height)
    {
        return new Rect(srcRect.x + x + (srcRect.width - width) / 2, srcRect.y + y + (srcRect.height - height) / 2, width, height);
    }

    public static Rect CreateCL(Rect srcRect, float x, float y, float width, float height)
    {
        return new Rect(srcRect.x + x, srcRect.y + y + (srcRect.height - height) / 2, width, height);
    }

    public static Rect CreateCR(Rect srcRect, float x, float y, float width, float height)
    {
        return new Rect(srcRect.x - x + srcRect.width - width, srcRect.y + y + (srcRect.height - height) / 2, width, height);
    }
}
