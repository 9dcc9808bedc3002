/*
 * Checks map-zone geometry along three paths. MapZoneContour turns a polygon into a band mesh
 * along its inner edge, and DrawPolygon.CreateMesh fills a list of polygons into one mesh.
 * Polygon2d answers point-inside tests and round-trips through MapZoneDataProperty's BSON bytes.
 * Meshes are judged by the triangle area that Area sums, not by their vertex layout. FrameLoop is
 * reset before and after each test, around the GameObjects the contour tests create.
 */
using System;
using System.Collections.Generic;
using Polygon2d = MathLib.Polygon2d;
using Vector2d = MathLib.Vector2d;
using UnityEngine;
using Xunit;

namespace Heroes.Tests
{
    // The map zones' geometry: the outline band MapZoneContour builds over Clipper and Poly2Tri, the
    // filled zone DrawPolygon builds over LibTessDotNet, and the polygon rules the zone manager uses.
    public class MapZoneTests : IDisposable
    {
        public MapZoneTests()
        {
            FrameLoop.Reset();
        }

        public void Dispose()
        {
            FrameLoop.Reset();
        }

        /// <summary>
        /// Builds a polygon from flat x,y pairs in order, e.g. (0, 0, 10, 0) gives points (0,0) and
        /// (10,0); the count must be even, or the last xy[i + 1] is out of range.
        /// </summary>
        private static Polygon2d Polygon(params float[] xy)
        {
            var polygon = new Polygon2d();
            for (int i = 0; i < xy.Length; i += 2)
                polygon.Points.Add(new Vector2d(xy[i], xy[i + 1]));
            return polygon;
        }

        /// <summary>
        /// Sums each triangle's area as half the absolute 2D cross product of two of its edges,
        /// using x and y only, so winding order does not matter; e.g. (0,0), (1,0), (0,1) gives
        /// |1·1 − 0·0| / 2 = 0.5.
        /// </summary>
        private static float Area(Mesh mesh)
        {
            Vector3[] v = mesh.vertices;
            int[] t = mesh.triangles;
            Assert.Equal(0, t.Length % 3);
            float area = 0;
            for (int i = 0; i < t.Length; i += 3)
            {
                Vector3 a = v[t[i]], b = v[t[i + 1]], c = v[t[i + 2]];
                area += Math.Abs((b.x - a.x) * (c.y - a.y) - (c.x - a.x) * (b.y - a.y)) / 2;
            }
            return area;
        }

        /// <summary>
        /// Gives the GameObject a MeshFilter and a MeshRenderer carrying the default UI material
        /// before MapZoneContour is added; the first contour test checks the renderer no longer
        /// holds that same material.
        /// </summary>
        private static MapZoneContour NewContour()
        {
            var go = new GameObject("contour");
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(UnityEngine.UI.Graphic.defaultGraphicMaterial);
            return go.AddComponent<MapZoneContour>();
        }

        [Fact]
        public void ContourIsABandOneUnitWideInsideTheZoneEdge()
        {
            MapZoneContour contour = NewContour();

            contour.Create(Polygon(0, 0, 10, 0, 10, 10, 0, 10));

            Mesh mesh = contour.Mesh;
            // A 10 by 10 square minus the 8 by 8 interior left by a one-unit inset: 100 − 64 = 36,
            // checked to one decimal place.
            Assert.Equal(100f - 64f, Area(mesh), 1);
            Vector3[] vertices = mesh.vertices;
            Vector2[] uv = mesh.uv;
            Assert.Equal(vertices.Length, uv.Length);
            for (int i = 0; i < vertices.Length; i++)
            {
                // Distance from the vertex to the square's nearest side; e.g. (1, 5) gives min(1,
                // 9, 5, 5) = 1, an inset-edge vertex, while outline vertices give 0.
                float edge = Math.Min(Math.Min(vertices[i].x, 10 - vertices[i].x), Math.Min(vertices[i].y, 10 - vertices[i].y));
                // u is 0 on the zone's edge and 1 on the inset edge
                Assert.Equal(uv[i].x == 0f ? 0f : 1f, edge, 2);
            }
            // each contour gets its own copy of the material
            Assert.NotSame(UnityEngine.UI.Graphic.defaultGraphicMaterial, contour.GetComponent<MeshRenderer>().sharedMaterial);
        }

        [Fact]
        public void ContourOfAZoneTooNarrowForTheBandHasNoMesh()
        {
            MapZoneContour contour = NewContour();

            // The zone is 1.5 units high, so insetting both long edges by one unit would leave 1.5
            // − 2 < 0 and no band can be built.
            contour.Create(Polygon(0, 0, 10, 0, 10, 1.5f, 0, 1.5f));

            Assert.Null(contour.Mesh);
        }

        [Fact]
        public void FilledZonesCoverTheirPolygonsAndOverlapsMerge()
        {
            // an L of three unit squares, and a square apart from it
            Mesh mesh = DrawPolygon.CreateMesh(new List<Polygon2d>
            {
                Polygon(0, 0, 2, 0, 2, 1, 1, 1, 1, 2, 0, 2),
                Polygon(5, 5, 6, 5, 6, 6, 5, 6),
            });
            // The L covers three unit squares and the separate square one, so 3 + 1 = 4.
            Assert.Equal(4f, Area(mesh), 2);

            // overlapping contours are merged, not cut out as holes
            mesh = DrawPolygon.CreateMesh(new List<Polygon2d> { Polygon(0, 0, 2, 0, 2, 2, 0, 2), Polygon(1, 1, 3, 1, 3, 3, 1, 3) });
            // Two 2 by 2 squares overlapping in a 1 by 1 square: 4 + 4 − 1 = 7, where cutting the
            // overlap out as a hole would give 6.
            Assert.Equal(7f, Area(mesh), 2);
        }

        [Fact]
        public void PolygonInsideTestAndSharedVertices()
        {
            Polygon2d l = Polygon(0, 0, 2, 0, 2, 1, 1, 1, 1, 2, 0, 2);
            Assert.True(l.IsInside(new Vector2d(0.5f, 1.5f)));
            Assert.True(l.IsInside(new Vector2d(1.5f, 0.5f)));
            // (1.5, 1.5) is in the L's missing upper-right square, outside the polygon though
            // inside its bounding box.
            Assert.False(l.IsInside(new Vector2d(1.5f, 1.5f)));
            Assert.False(l.IsInside(new Vector2d(-1, 0.5f)));

            // zones that reuse a vertex are siblings: equal points meet in a HashSet
            var vertices = new HashSet<Vector2d>(l.Points);
            vertices.IntersectWith(Polygon(2, 0, 3, 0, 3, 1, 2, 1).Points);
            // The L and the square to its right share (2,0) and (2,1); the count of 2 relies on
            // Vector2d equality and hashing matching equal coordinates.
            Assert.Equal(2, vertices.Count);
        }

        [Fact]
        public void ZonePolygonsSurviveTheBsonProperty()
        {
            // Registers the BSON types the property's serialization reads before Serialize is
            // called.
            Heroes.Common.BsonHelper.RegisterTypes(false);
            var property = new MapZoneDataProperty();
            property.Value.Polygons.Add(Polygon(0, 0, 4, 0, 4, 3));
            property.Serialize();

            // A new property given only the serialized bytes must rebuild the same single
            // triangle, point for point.
            var copy = new MapZoneDataProperty { SerializedBytes = property.SerializedBytes };

            Assert.Single(copy.Value.Polygons);
            Assert.Equal(property.Value.Polygons[0].Points, copy.Value.Polygons[0].Points);
        }
    }
}
