using System.Collections.Generic;
using Newtonsoft.Json;

namespace MathLib
{
    /// <summary>
    /// A closed polygon of a map zone, its points in order (the last joins the first).
    /// </summary>
    public class Polygon2d
    {
        [JsonProperty("points")]
        private List<Vector2d> _points = new List<Vector2d>();

        public List<Vector2d> Points
        {
            get { return _points; }
        }

        /// <summary>
        /// Even-odd rule: a point is inside when a ray from it crosses the edges an odd number of
        /// times. Works for either winding.
        /// </summary>
        public bool IsInside(Vector2d point)
        {
            bool inside = false;
            for (int i = 0, j = _points.Count - 1; i < _points.Count; j = i++)
            {
                Vector2d a = _points[i];
                Vector2d b = _points[j];
                if ((a.y > point.y) != (b.y > point.y) &&
                    point.x < (b.x - a.x) * (point.y - a.y) / (b.y - a.y) + a.x)
                {
                    inside = !inside;
                }
            }
            return inside;
        }
    }
}
