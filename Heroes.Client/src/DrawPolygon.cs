/*
 * Turns 2D polygons into a flat mesh with LibTessDotNet and shows it through this object's
 * MeshFilter and MeshRenderer, in edit mode as well. Create gives the renderer its own material
 * copy, so Color changes affect only this object, and frees the previous mesh and material it
 * made.
 */
using UnityEngine;
using LibTessDotNet;
using MathLib;
using System.Collections.Generic;

[ExecuteInEditMode]
public class DrawPolygon : MonoBehaviour
{
    MeshFilter _meshFilter;
    MeshRenderer _meshRender;

    Material _material;
    Mesh _mesh;

    /// <summary>
    /// Reads and writes the renderer's shared material, which after Create is this object's own
    /// copy; it reads as white when there is no renderer.
    /// </summary>
    public Color Color
    {
        get
        {
            if (_meshRender != null)
            {
                return _meshRender.sharedMaterial.color;
            }
            return Color.white;
        }
        set
        {
            if (_meshRender != null)
            {
                _meshRender.sharedMaterial.color = value;
            }
        }
    }

    public Mesh Mesh
    {
        get
        {
            return _mesh;
        }
    }

    public MeshRenderer MeshRenderer
    {
        get
        {
            return _meshRender;
        }
    }

    public void Create(List<Polygon2d> polygons)
    {
        if (polygons.Count > 1)
        {
            // Only the element at index 1 is removed, and the caller's list is changed in place.
            polygons.RemoveAt(1);
        }

        _meshFilter = gameObject.GetComponent<MeshFilter>();
        _meshRender = gameObject.GetComponent<MeshRenderer>();

        // The mesh and material from earlier calls are freed before new ones are made.
        Utils.Destroy(_mesh);
        Utils.Destroy(_material);

        _mesh = CreateMesh(polygons);

        // The copy is made from whatever material the renderer currently shares.
        _material = new Material(_meshRender.sharedMaterial);

        _meshFilter.sharedMesh = _mesh;
        _meshRender.sharedMaterial = _material;
    }

    void Awake()
    {
        _meshFilter = gameObject.GetComponent<MeshFilter>();
        _meshRender = gameObject.GetComponent<MeshRenderer>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Frees the mesh and material this component made.
    /// </summary>
    void OnDestroy()
    {
        Utils.Destroy(_material);
        Utils.Destroy(_mesh);
    }

    public static Mesh CreateMesh(List<Polygon2d> polygons)
    {
        var tess = new Tess();

        tess.SUnitX = 0.01f;
        tess.SUnitY = 0.01f;

        foreach (var polygon in polygons)
        {
            // Z is set to 0, so the mesh lies in the local XY plane.
            var contour = new ContourVertex[polygon.Points.Count];
            for (int i = 0; i < polygon.Points.Count; i++)
            {
                contour[i].Position.X = polygon.Points[i].x;
                contour[i].Position.Y = polygon.Points[i].y;
                contour[i].Position.Z = 0;
            }

            // Forcing every contour to counter-clockwise makes each one count +1, so with the
            // Positive rule overlapping polygons fill as a union and nothing is cut out as a hole.
            tess.AddContour(contour, ContourOrientation.CounterClockwise);
        }

        // With a polygon size of 3 the output is triangles, so Elements can be used directly as
        // the mesh's triangle indices.
        tess.Tessellate(WindingRule.Positive, ElementType.Polygons, 3);

        var mesh = new Mesh();

        var vertices = new Vector3[tess.VertexCount];
        var uvs = new Vector2[tess.VertexCount];

        for (var i = 0; i < tess.VertexCount; i++)
        {
            vertices[i].x = tess.Vertices[i].Position.X;
            vertices[i].y = tess.Vertices[i].Position.Y;
            vertices[i].z = tess.Vertices[i].Position.Z;

            // All UVs are zero, so a textured material shows a single texel.
            uvs[i].x = 0;
            uvs[i].y = 0;
        }

        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.triangles = tess.Elements;
        mesh.name = "MyMesh";

        return mesh;
    }
}
