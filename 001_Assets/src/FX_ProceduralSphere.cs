/*
 * Create grows one shared list of unit directions and rebuilds the triangle index list once per
 * pass, while Midpoint appends a direction per edge and records it in that pass's dictionary.
 * Every direction is both a vertex normal and, times _radius, a vertex position.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds a sphere mesh: an icosahedron whose triangles are split in four _subdivisions times, every
/// vertex pushed out to _radius from the centre.
/// </summary>
public static class FX_ProceduralSphere
{
    public static Mesh Create(float _radius, int _subdivisions)
    {
        // t is the golden ratio (about 1.618); the twelve points (±1, ±t, 0) and their cyclic
        // permutations are the corners of a regular icosahedron.
        float t = (1f + Mathf.Sqrt(5f)) * 0.5f;
        List<Vector3> dirs = new List<Vector3>
        {
            new Vector3(-1, t, 0), new Vector3(1, t, 0), new Vector3(-1, -t, 0), new Vector3(1, -t, 0),
            new Vector3(0, -1, t), new Vector3(0, 1, t), new Vector3(0, -1, -t), new Vector3(0, 1, -t),
            new Vector3(t, 0, -1), new Vector3(t, 0, 1), new Vector3(-t, 0, -1), new Vector3(-t, 0, 1)
        };
        for (int i = 0; i < dirs.Count; i++)
        {
            dirs[i] = dirs[i].normalized;
        }
        // 20 triangles, three indices each.
        List<int> tris = new List<int>
        {
            0, 11, 5, 0, 5, 1, 0, 1, 7, 0, 7, 10, 0, 10, 11,
            1, 5, 9, 5, 11, 4, 11, 10, 2, 10, 7, 6, 7, 1, 8,
            3, 9, 4, 3, 4, 2, 3, 2, 6, 3, 6, 8, 3, 8, 9,
            4, 9, 5, 2, 4, 11, 6, 2, 10, 8, 6, 7, 9, 8, 1
        };

        // Each pass quadruples the triangles: after n passes there are 20·4^n triangles and
        // 10·4^n+2 vertices, so 2 passes give 320 and 162.
        for (int s = 0; s < _subdivisions; s++)
        {
            // Each edge gets one midpoint, shared by the two triangles on either side of it.
            Dictionary<long, int> midpoints = new Dictionary<long, int>();
            List<int> next = new List<int>();
            for (int i = 0; i < tris.Count; i += 3)
            {
                int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                int ab = Midpoint(a, b, dirs, midpoints), bc = Midpoint(b, c, dirs, midpoints), ca = Midpoint(c, a, dirs, midpoints);
                // Three corner triangles and the middle one, each keeping the winding of a, b, c.
                next.AddRange(new[] { a, ab, ca, b, bc, ab, c, ca, bc, ab, bc, ca });
            }
            tris = next;
        }

        Vector3[] vertices = new Vector3[dirs.Count];
        for (int i = 0; i < dirs.Count; i++)
        {
            vertices[i] = dirs[i] * _radius;
        }
        Mesh mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.normals = dirs.ToArray();
        mesh.triangles = tris.ToArray();
        mesh.RecalculateBounds();
        return mesh;
    }

    static int Midpoint(int _a, int _b, List<Vector3> _dirs, Dictionary<long, int> _midpoints)
    {
        // The smaller index goes in the high half, so (5,2) and (2,5) both give (2<<32)|5.
        long key = _a < _b ? ((long)_a << 32) | (uint)_b : ((long)_b << 32) | (uint)_a;
        int index;
        if (!_midpoints.TryGetValue(key, out index))
        {
            index = _dirs.Count;
            // The average of two unit vectors lies inside the sphere, so it is normalized back
            // onto it.
            _dirs.Add(((_dirs[_a] + _dirs[_b]) * 0.5f).normalized);
            _midpoints.Add(key, index);
        }
        return index;
    }
}
