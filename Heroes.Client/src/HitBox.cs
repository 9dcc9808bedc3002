/*
 * A Graphic that clears its mesh, so it draws nothing while still being a Graphic that UI raycasts
 * can hit.
 */
using UnityEngine.UI;

public class HitBox : Graphic
{
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}
