// Stand-in for TubeRenderer (builds a tube mesh along points), written from this project's calls.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds a tube mesh of the given radius along its points into the MeshFilter on the same
/// object: a ring of edgeCount vertices around each point, facing along the line, joined by
/// quads, with optional flat caps at the ends.
/// </summary>
public class TubeRenderer : MonoBehaviour
{
    /// <summary>Which ends get a cap.</summary>
    public enum CapMode
    {
        None,
        Begin,
        End,
        Both
    }

    /// <summary>Points of the centre line (local space).</summary>
    public Vector3[] points = new Vector3[0];

    /// <summary>Tube radius.</summary>
    public float radius = 0.1f;

    /// <summary>Vertices per ring.</summary>
    public int edgeCount = 12;

    /// <summary>Which ends are capped.</summary>
    public CapMode caps = CapMode.Both;

    private Mesh _mesh;

    /// <summary>Rebuilds the mesh now.</summary>
    public void ForceUpdate()
    {
        var filter = GetComponent<MeshFilter>();
        if (filter == null) filter = gameObject.AddComponent<MeshFilter>();
        if (_mesh == null)
        {
            _mesh = new Mesh { name = "Tube" };
        }
        Build(_mesh);
        filter.sharedMesh = _mesh;
    }

    private void Build(Mesh mesh)
    {
        mesh.Clear();
        var pts = points ?? new Vector3[0];
        int edges = Mathf.Max(3, edgeCount);
        if (pts.Length < 2)
        {
            return;
        }
        var vertices = new List<Vector3>();
        var normals = new List<Vector3>();
        var triangles = new List<int>();

        // A frame carried along the line keeps the rings from twisting.
        Vector3 firstTangent = (pts[1] - pts[0]).normalized;
        Vector3 normal = Vector3.Cross(firstTangent, Mathf.Abs(firstTangent.y) < 0.99f ? Vector3.up : Vector3.right).normalized;
        for (int i = 0; i < pts.Length; i++)
        {
            Vector3 tangent = Tangent(pts, i);
            normal = (normal - tangent * Vector3.Dot(normal, tangent)).normalized;
            if (normal.sqrMagnitude < 1e-6f)
            {
                normal = Vector3.Cross(tangent, Mathf.Abs(tangent.y) < 0.99f ? Vector3.up : Vector3.right).normalized;
            }
            Vector3 binormal = Vector3.Cross(tangent, normal);
            for (int e = 0; e < edges; e++)
            {
                float angle = e * Mathf.PI * 2f / edges;
                Vector3 dir = normal * Mathf.Cos(angle) + binormal * Mathf.Sin(angle);
                vertices.Add(pts[i] + dir * radius);
                normals.Add(dir);
            }
        }
        for (int i = 0; i < pts.Length - 1; i++)
        {
            int ring = i * edges;
            int next = ring + edges;
            for (int e = 0; e < edges; e++)
            {
                int e1 = (e + 1) % edges;
                triangles.Add(ring + e);
                triangles.Add(next + e);
                triangles.Add(ring + e1);
                triangles.Add(ring + e1);
                triangles.Add(next + e);
                triangles.Add(next + e1);
            }
        }
        if (caps == CapMode.Begin || caps == CapMode.Both)
        {
            AddCap(vertices, normals, triangles, pts[0], -Tangent(pts, 0), 0, edges, true);
        }
        if (caps == CapMode.End || caps == CapMode.Both)
        {
            int last = pts.Length - 1;
            AddCap(vertices, normals, triangles, pts[last], Tangent(pts, last), last * edges, edges, false);
        }
        mesh.vertices = vertices.ToArray();
        mesh.normals = normals.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.RecalculateBounds();
    }

    private static Vector3 Tangent(Vector3[] pts, int i)
    {
        Vector3 t = i == 0 ? pts[1] - pts[0]
            : i == pts.Length - 1 ? pts[i] - pts[i - 1]
            : (pts[i + 1] - pts[i - 1]);
        return t.sqrMagnitude > 1e-12f ? t.normalized : Vector3.forward;
    }

    private static void AddCap(List<Vector3> vertices, List<Vector3> normals, List<int> triangles, Vector3 center, Vector3 facing, int ringStart, int edges, bool reverse)
    {
        int centerIndex = vertices.Count;
        vertices.Add(center);
        normals.Add(facing);
        for (int e = 0; e < edges; e++)
        {
            int a = ringStart + e;
            int b = ringStart + (e + 1) % edges;
            triangles.Add(centerIndex);
            triangles.Add(reverse ? b : a);
            triangles.Add(reverse ? a : b);
        }
    }
}
