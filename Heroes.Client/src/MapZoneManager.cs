/*
 * Keeps the list of MapZone children under this object and drives their rendering and network
 * bookkeeping. Zones are gathered from existing children in Awake or made by CreateZone. Both
 * rebuild paths first tear down every zone's render, then call Rebuild with an editor or game
 * flag. Before serialization, zones are linked to neighbours that share a vertex, and each owned
 * network map object is attached to the zone whose polygon contains it. ComputeUnexploredArea
 * merges the polygons of zones not owned locally and grows them outward into render outlines.
 */
using UnityEngine;
using System.Collections.Generic;

using Heroes.Common.NetworkFramework;
using Heroes.Common.Game.Map;

using MathLib;

using ClipperLib;

using Vector2d = MathLib.Vector2d;
using ClipperPath = System.Collections.Generic.List<ClipperLib.FPoint>;
using Paths = System.Collections.Generic.List<System.Collections.Generic.List<ClipperLib.FPoint>>;

[ExecuteInEditMode] 
public class MapZoneManager : MonoBehaviour
{
    //---------------------------------------------------------------------------------
	GameObject _gameVisualization;
    public Texture _contourDefaultTexture;
    public Texture _contourSelectedTexture;
    //---------------------------------------------------------------------------------
    public GameObject PolygonPrefab;
    public GameObject ContourPrefab;
    //---------------------------------------------------------------------------------
    List<MapZone> _zones = new List<MapZone>();
    //---------------------------------------------------------------------------------
    public List<MapZone> Zones { get { return _zones; } }
    //---------------------------------------------------------------------------------
    #region Editor
    public MapZone CreateZone()
    {
        // The zone sits at the manager's origin, so its polygon points are in the manager's local
        // space; SetParent with false keeps the local transform rather than the world one.
        GameObject zone = new GameObject();
        zone.transform.SetParent(transform, false);
        zone.transform.localPosition = Vector3.zero;

        MapZone mapZone = zone.AddComponent<MapZone>();
        _zones.Add(mapZone);

        MapObject mapObject = zone.AddComponent<MapObject>();
        mapObject.IsNetworkObject = true;

        return mapZone;
    }

    public void DestroyZone(MapZone zone)
    {
        // The zone is removed from the list before its object is destroyed, so later loops never
        // reach a destroyed zone.
        _zones.Remove(zone);
        Utils.Destroy(zone.gameObject);
    }

    public void RebuildEditorVisualization()
    {
        // Old render objects are destroyed first, so each Rebuild starts without the previous
        // render.
        DestoryRender();
        foreach (MapZone zone in Zones)
            zone.Rebuild(true);
    }

    public void RebuildGameVisualization()
    {
        DestoryRender();
        foreach (MapZone zone in Zones)
            zone.Rebuild(false);
    }

    List<Polygon2d> ComputeUnexploredArea()
    {
        Paths solution = new Paths();
        Paths visible = new Paths();

        Clipper c = new Clipper();
        foreach (MapZone zone in Zones)
        {
            // Zones owned locally count as explored and are left out; only other zones form the
            // area.
            if (zone.NetOwnerComponent.IsMine)
                continue;
            foreach (Polygon2d poly in zone.Polygons)
            {
                ClipperPath subj = new ClipperPath();
                foreach (Vector2d v in poly.Points)
                    subj.Add(new FPoint(v.x, v.y));
                c.AddPath(subj, PolyType.ptSubject, true );
            }
        }

        // pftPositive treats only regions with a positive winding count as filled, so overlapping
        // polygons merge into one outline while polygon orientation decides what is kept.
        c.Execute(ClipType.ctUnion, solution, PolyFillType.pftPositive, PolyFillType.pftPositive);

        // несколько кружков визуализатора карты объедены в области - теперь их надо расширить
        double offset = MapZone.RenderHeight * GlobalGameData.MapScaleToVector;
        // Miter limit 2 and arc tolerance 0.25; with round joins, the tolerance sets how closely
        // the rounded corners follow a true arc.
        ClipperOffset co = new ClipperOffset(2.0, 0.25);
        co.AddPaths(solution, JoinType.jtRound, EndType.etClosedPolygon);
        // A positive delta grows each outline outward by offset; for example, a RenderHeight of 2
        // with a scale factor of 0.5 pushes every edge out by 1 unit.
        co.Execute(ref visible, offset);

        List<Polygon2d> polygons = new List<Polygon2d>();
        // The result is built from the expanded outline.
        foreach(ClipperPath poly in visible)
        {
            Polygon2d p = new Polygon2d();
            polygons.Add(p);
            foreach (FPoint v in poly)
                p.Points.Add(new Vector2d((float)v.X, (float)v.Y));
        }

        return polygons;
    }
    #endregion

    public void DestoryRender()
    {
        foreach (var zone in Zones)
            zone.DestroyRender();
        // The shared game visualization is destroyed along with the per-zone renders.
        Utils.Destroy(_gameVisualization);
    }

    void Awake()
    {
        // Picks up zones already placed under this object, including ones made by CreateZone
        // earlier; GetComponentsInChildren also searches this object itself and skips inactive
        // children.
        _zones.AddRange(transform.GetComponentsInChildren<MapZone>());
    }

    void Start()
    {

    }

    void Update()
    {
        if (!GameManager.IsInGameState)
            return;

        if (_gameVisualization != null)
        {
            // In game state, keeps the visualization aligned with the manager every frame;
            // lossyScale is the manager's world scale, applied as the visualization's local scale.
            _gameVisualization.transform.position = transform.position;
            _gameVisualization.transform.localScale = transform.lossyScale;
        }
    }

    void OnDestroy()
    {
        DestoryRender();
    }

    #region Serialization

    void PrepareToSerialize()
    {
        Map map = Map.FindMap(transform);
        foreach (MapZone zone in _zones)
        {
            // Reset runs on every zone in this first loop, before the second loop adds any
            // ZoneObjects.
            zone.NetZoneComponent.Reset();

            // Collects all vertices of the zone's polygons, compared by Vector2d equality, so two
            // zones count as siblings only when a point matches exactly.
            HashSet<MathLib.Vector2d> vertices = new HashSet<MathLib.Vector2d>();
            foreach (Polygon2d poly in zone.Polygons)
                vertices.UnionWith(poly.Points);

            // Each pair is checked from both sides, so the sibling link is recorded on both zones;
            // the cost grows with the square of the zone count.
            foreach (MapZone other in _zones)
            {
                if (other == zone)
                    continue;
                HashSet<MathLib.Vector2d> otherVertices = new HashSet<MathLib.Vector2d>();
                foreach (Polygon2d poly in other.Polygons)
                    otherVertices.UnionWith(poly.Points);
                otherVertices.IntersectWith(vertices);

                if (otherVertices.Count > 0)
                    zone.NetZoneComponent.SiblingZones.Add(other.NetZoneComponent.NetObject.ObjId);
            }
        }

        foreach(MapObject mapObject in map.MapObjects)
        {
            // Only network objects with an OwnerComponent get a zone.
            if (!mapObject.IsNetworkObject)
                continue;

            OwnerComponent owner = mapObject.NetObject.GetComponent<OwnerComponent>();
            if (owner == null)
                continue;

            Vector3 pos = mapObject.transform.position;
            // Only x and y of the world position are used, and the first zone containing the point
            // wins.
            MapZone zone = FindZone(new Vector2d(pos.x, pos.y));
            if (zone != null)
            {
                owner.Zone = zone.NetZoneComponent;
                zone.NetZoneComponent.ZoneObjects.Add(owner.NetObject.ObjId);
            }
            else
                owner.Zone = null;
        }
    }

	public void OnMapInitialized()
	{
		// Game-mode rendering is built once the map has loaded.
		RebuildGameVisualization ();
    }

    MapZone FindZone(Vector2d pos)
    {
        foreach (MapZone zone in _zones)
        {
            // The point is moved into the zone's local space because its polygons are tested in
            // that space; z is taken as 0.
            Vector3 localPt = zone.transform.InverseTransformPoint(new UnityEngine.Vector2(pos.x, pos.y));
            foreach (Polygon2d poly in zone.Polygons)
                if (poly.IsInside(new Vector2d(localPt.x, localPt.y)))
                    return zone;
        }
        return null;
    }
    #endregion
}
