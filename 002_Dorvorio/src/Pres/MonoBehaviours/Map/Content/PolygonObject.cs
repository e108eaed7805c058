/*
 * Builds a flat polygon mesh on the XZ plane from 2D points, sharing one mesh between the filter
 * and the collider, and can add a closed line outline. Init takes the center from the original
 * points, then reduces the point count, triangulates, lifts the points to 3D, uses world x and z
 * as UVs, and computes in-plane normals. It destroys any earlier mesh before assigning the new
 * one. InitWithOutline chains Init(points, material), AddOutline and SetLineMaterial in that
 * order, because the line material needs the child LineRenderer that AddOutline creates.
 */
using System;
using System.Linq;
using Dorvorio.Pres.MapObjects.Geometry;
using Dorvorio.Pres.MonoBehaviours.Map.Content.Modifiers;
using Dorvorio.Pres.Utils;
using Mapbox.Unity.Utilities;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content
{
  [RequireComponent(typeof(MeshRenderer))]
  [RequireComponent(typeof(Mesh))]
  [RequireComponent(typeof(MeshCollider))]
  [RequireComponent(typeof(MeshFilter))]
  [RequireComponent(typeof(Material))]
  public class PolygonObject : MonoBehaviour, IVisualizerObject
  {
    public Vector3 CenterPoint { get; private set; }
    public Material MainMaterial { get => GetComponent<MeshRenderer>().material; private set => GetComponent<MeshRenderer>().material = value; }
    public Material OutlineMaterial { get => GetComponentInChildren<LineRenderer>().material; private set => GetComponentInChildren<LineRenderer>().material = value; }

    public void Init(Vector2[] points)
    {
      // The center comes from the unreduced points, before simplification.
      CenterPoint = GeoConversions.GetMidpointPosition(points);

      // Triangulation, vertices and normals all use this reduced array, so the triangle indices
      // match the vertex order.
      points = PolygonGeneration.TryReducePointCount(points);
      var triangulator = new Triangulator(points);
      var indices = triangulator.Triangulate();

      var vertices3D = ToPoints3D(points);
      var uvs = UvsFor(vertices3D);

      if (GetComponent<MeshFilter>().mesh)   // Needed to save memory when "deleting" the MapObject. 
        DestroyImmediate(GetComponent<MeshFilter>().mesh);

      if (GetComponent<MeshCollider>().sharedMesh) // Needed to save memory when "deleting" the MapObject. 
        DestroyImmediate(GetComponent<MeshCollider>().sharedMesh);

      var mesh = new Mesh
      {
        vertices = vertices3D,
        triangles = indices,
        uv = uvs,
        normals = NormalsFor(vertices3D),
      };

      mesh.RecalculateBounds();
      // The collider and the filter share one mesh instance, which is why both slots are checked
      // and destroyed above.
      GetComponent<MeshCollider>().sharedMesh = mesh;
      GetComponent<MeshFilter>().mesh = mesh;
    }

    private static Vector3[] ToPoints3D(Vector2[] points)
    {
      // Each 2D point (x, y) is placed on the XZ plane.
      return points.Select(point => point.ToVector3xz()).ToArray();
    }

    private static Vector2[] UvsFor(Vector3[] vertices)
    {
      return vertices
        .Select(ToUv)
        .ToArray();
    }

    private static Vector2 ToUv(Vector3 vertex)
    {
      // UVs equal world x and z, so textures tile in world units; for example, vertex (2, 0, 5)
      // gets uv (2, 5).
      return new Vector2(vertex.x, vertex.z);
    }

    /// <summary>
    /// Each normal lies in the plane and bisects the corner toward the neighbors, flipped to agree
    /// with the perpendicular of the prev-to-next chord. The summed edge term acts as a winding
    /// check. For the square (0,0), (1,0), (1,1), (0,1), corner 0 first gets (1,0,1)/√2; the sum is
    /// -2, so all normals invert to point outward.
    /// </summary>
    private static Vector3[] NormalsFor(Vector3[] vertices)
    {
      var area = 0f;
      var normals = new Vector3[vertices.Length];
      for (var i = 0; i < vertices.Length; i++)
      {
        var prevIndex = (i + vertices.Length - 1) % vertices.Length;
        var nextIndex = (i + 1) % vertices.Length;
        var prevVertex = vertices[prevIndex];
        var nextVertex = vertices[nextIndex];
        var vertex = vertices[i];

        var vectorToPrev = (prevVertex - vertex).normalized;
        var vectorToNext = (nextVertex - vertex).normalized;
        // When the neighbors are opposite each other, the bisector would be zero, so a
        // perpendicular to the edge is used instead.
        var normal = vectorToPrev == -vectorToNext
          ? Vector3.Cross(vectorToNext, Vector3.up)
          : (vectorToPrev + vectorToNext).normalized;
        var inherentNormal = Vector3.Cross((nextVertex - prevVertex).normalized, Vector3.up);
        normal *= Mathf.Sign(Vector3.Dot(normal, inherentNormal));
        normals[i] = normal;
        area += (nextVertex.x - vertex.x) * (nextVertex.z + vertex.z);
      }

      if (area < 0) Invert(normals);
      return normals;
    }

    public void Init(Vector2[] points, Material polyMaterial)
    {
      Init(points);
      SetPolygonMaterial(polyMaterial);
    }

    public void InitWithOutline(Vector2[] points, Material polyMaterial, Material lineMaterial)
    {
      Init(points, polyMaterial);
      AddOutline(points);
      SetLineMaterial(lineMaterial);
    }

    private static void Invert(Vector3[] normals)
    {
      for (var i = 0; i < normals.Length; i++)
      {
        normals[i] = -normals[i];
      }
    }

    private void SetPolygonMaterial(Material inputMaterial)
    {
      MainMaterial = inputMaterial;
      GetComponent<MeshRenderer>().material = MainMaterial;

      // Shaders that have an _OutlineWidth property get an OutlineMaterialScaler component.
      if (MainMaterial.HasProperty("_OutlineWidth"))
        transform.gameObject.AddComponent<OutlineMaterialScaler>();
    }

    /// <summary>
    /// Needs the child LineRenderer that AddOutline creates; without it the lookups below return
    /// null.
    /// </summary>
    public void SetLineMaterial(Material inputMaterial)
    {
      OutlineMaterial = inputMaterial;
      // Both line ends take the material's color, replacing the white that AddOutline set.
      var color = OutlineMaterial.color;
      GetComponentInChildren<LineRenderer>().startColor = color;
      GetComponentInChildren<LineRenderer>().endColor = color;
      GetComponentInChildren<LineRenderer>().material = OutlineMaterial;
    }

    public void AddOutline(Vector2[] points)
    {
      // Applies the same reduction to the same input as Init, so the outline follows the mesh
      // vertices.
      points = PolygonGeneration.TryReducePointCount(points);
      var lineRendererPoints = new Vector3[points.Length];
      for (var i = 0; i < lineRendererPoints.Length; i++)
      {
        // The outline sits 0.2 units above the fill so that it draws over it.
        lineRendererPoints[i] = new Vector3(points[i].x, 0.2f, points[i].y);
      }

      var outline = new GameObject("Outline");
      outline.transform.SetParent(transform, false);
      var lineRenderer = outline.AddComponent<LineRenderer>();
      lineRenderer.positionCount = lineRendererPoints.Length;
      lineRenderer.SetPositions(lineRendererPoints);
      lineRenderer.startColor = Color.white;
      lineRenderer.endColor = Color.white;
      lineRenderer.startWidth = 0.1f;
      lineRenderer.endWidth = 0.1f;
      lineRenderer.numCapVertices = 0;
      lineRenderer.numCornerVertices = 0;
      // Local space keeps the outline attached to the polygon's transform.
      lineRenderer.useWorldSpace = false;
      lineRenderer.loop = true; // Close the loop
      lineRenderer.textureMode = LineTextureMode.Stretch;
    }

    public void SetSelected(bool selected)
    {
      throw new NotImplementedException();
    }
  }
}
