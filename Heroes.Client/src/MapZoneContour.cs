/*
 * Builds an outline mesh for a zone. The polygon is shrunk inward with Clipper, Poly2Tri
 * triangulates the band between the original edge and the shrunken contour, and the mesh is drawn
 * with a private copy of the renderer's material. Create can run repeatedly because it destroys
 * the previous mesh and material first, and OnDestroy releases the last ones.
 */
using UnityEngine;
using MathLib;
using System.Collections.Generic;
using System;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Game.Map;
using Heroes.Common.Game;
using Heroes.Common;
using Poly2Tri;
using ClipperLib;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class MapZoneContour : MonoBehaviour
{
    /// <summary>
    /// Marks each triangulation point as outer edge or inner contour so CreateMesh can set uv.x
    /// across the band.
    /// </summary>
    private struct PointUserData
    {
        public bool Outside;
    }

    private MeshFilter _meshFilter;
    private MeshRenderer _meshRender;
    private Material _material;
    private Mesh _mesh;

    public Color Color
    {
        // After Create, this reads and writes the material copy Create made; before Create, it is
        // whatever material the prefab assigned.
        get { return _meshRender.sharedMaterial.color; }
        set { _meshRender.sharedMaterial.color = value; }
    }

    public Texture Texture
    {
        set { _meshRender.sharedMaterial.mainTexture = value; }
    }

    public Mesh Mesh
    {
        get { return _mesh; }
    }

    public void Create(Polygon2d polygon)
    {
        _meshFilter = gameObject.GetComponent<MeshFilter>();
        _meshRender = gameObject.GetComponent<MeshRenderer>();

        // Releases the previous mesh and material so repeated calls do not accumulate them.
        Utils.Destroy(_mesh);
        Utils.Destroy(_material);
        _mesh = CreateMesh(polygon);
        // Copying the material keeps Color and Texture changes on this outline from reaching the
        // shared asset used by other outlines.
        _material = new Material(_meshRender.sharedMaterial);
        _meshFilter.sharedMesh = _mesh;
        _meshRender.sharedMaterial = _material;
    }

    void Awake()
    {
        _meshFilter = gameObject.GetComponent<MeshFilter>();
        _meshRender = gameObject.GetComponent<MeshRenderer>();
    }

    void Update()
    {
    }

    void OnDestroy()
    {
        Utils.Destroy(_material);
        Utils.Destroy(_mesh);
    }

    private Mesh CreateMesh(Polygon2d srcPolygon)
    {
        var points = srcPolygon.Points;
        List<FPoint> orig = new List<FPoint>(points.Count);
        foreach (var p in points)
        {
            orig.Add(new FPoint(p.x, p.y));
        }

        PolyTree polyTree = new PolyTree();

        // Clipper's miter limit and arc tolerance; with round joins, a delta of -1 offsets the
        // edge inward by one unit.
        ClipperOffset co = new ClipperOffset(2.0f, 0.25f);
        co.AddPath(orig, JoinType.jtRound, EndType.etClosedPolygon);
        co.Execute(ref polyTree, -1.0f);

        // A polygon too thin to survive the inward offset yields no contour, and Create then
        // assigns a null mesh.
        if (polyTree == null || polyTree.Total == 0)
        {
            return null;
        }

        // Only the first resulting contour is used, so if the offset splits the shape, one piece
        // is kept.
        List<FPoint> list = polyTree.GetFirst().Contour;
        Vector3[] v = new Vector3[list.Count];
        for (int i = 0; i < v.Length; ++i)
        {
            v[i] = new Vector3((float)list[i].X, (float)list[i].Y, 0);
        }

        PolygonPoint[] pp = new PolygonPoint[points.Count];
        List<PolygonPoint> polygonPoints = new List<PolygonPoint>();
        foreach (var p in points)
        {
            PolygonPoint point = new PolygonPoint(p.x, p.y);
            point.UserData = new PointUserData() { Outside = true };
            polygonPoints.Add(point);
        }

        Polygon polygon = new Polygon(polygonPoints);

        List<PolygonPoint> holePoints = new List<PolygonPoint>();
        foreach (var p in list)
        {
            PolygonPoint point = new PolygonPoint(p.X, p.Y);
            point.UserData = new PointUserData() { Outside = false };
            holePoints.Add(point);
        }

        // The shrunken contour becomes a hole, so the triangles cover only the band along the
        // edge.
        polygon.AddHole(new Polygon(holePoints));
        P2T.Triangulate(polygon);

        List<Vector3> vertices = new List<Vector3>(polygon.Triangles.Count * 3);
        List<Vector2> uv = new List<Vector2>(polygon.Triangles.Count * 3);
        int[] indices = new int[(polygon.Triangles.Count * 3)];

        int idx = 0;
        Dictionary<TriangulationPoint, int> addedPoints = new Dictionary<TriangulationPoint, int>();
        foreach (var t in polygon.Triangles)
        {
            foreach (var p in t.Points)
            {
                int index = 0;
                // The dictionary turns each triangulation point into one vertex that all of its
                // triangles share.
                if (!addedPoints.TryGetValue(p, out index))
                {
                    index = vertices.Count;
                    addedPoints[p] = index;
                    vertices.Add(new Vector3(p.Xf, p.Yf, 0));
                    var data = (PointUserData)p.UserData;
                    // uv.x is 0 on the outer edge and 1 on the inner contour, so the texture's x
                    // axis runs across the band width.
                    uv.Add(new Vector2(data.Outside ? 0.0f : 1.0f, 0.0f));
                }

                indices[idx++] = index;
            }

            // flip triangle
            int value = indices[idx - 1];
            // Swapping the last two indices reverses each triangle's winding, which decides which
            // face Unity renders as front.
            indices[idx - 1] = indices[idx - 2];
            indices[idx - 2] = value;
        }

        // setup mesh
        Mesh mesh = new Mesh();

        mesh.vertices = vertices.ToArray();

        mesh.uv = uv.ToArray();

        mesh.triangles = indices;

        // Recomputes normals and bounds from the final vertex and index arrays.
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();

        mesh.name = "MyMesh";

        return mesh;
    }
}
