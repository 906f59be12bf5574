using UnityEngine;

/// <summary>
/// Builds the box mesh a volume decal is projected through: one unit wide, xyRatio high, and
/// depthRatio deep, shifted back by depthOffset of its depth. The texture tiles and lifetime are
/// for the decal shader, which drawing leaves to the renderer.
/// </summary>
public static class FX_VolumeDecal
{
    public static Mesh CreateDecalMesh(float depthRatio, float depthOffset, float xyRatio, int texturePageTilesU, int texturePageTilesV, int texturePageRangeStart, int texturePageRangeEnd, float lifetime)
    {
        float x = 0.5f;
        float y = 0.5f * xyRatio;
        float zFront = depthRatio * (1f - depthOffset);
        float zBack = -depthRatio * depthOffset;

        Vector3[] corners =
        {
            new Vector3(-x, -y, zBack), new Vector3(x, -y, zBack), new Vector3(x, y, zBack), new Vector3(-x, y, zBack),
            new Vector3(-x, -y, zFront), new Vector3(x, -y, zFront), new Vector3(x, y, zFront), new Vector3(-x, y, zFront)
        };
        Vector3[] normals = new Vector3[corners.Length];
        for (int i = 0; i < corners.Length; i++)
        {
            normals[i] = corners[i].normalized;
        }

        // Two clockwise triangles a face: back, front, left, right, top, bottom.
        int[] triangles =
        {
            0, 3, 2, 0, 2, 1, 5, 6, 7, 5, 7, 4, 4, 7, 3, 4, 3, 0,
            1, 2, 6, 1, 6, 5, 3, 7, 6, 3, 6, 2, 4, 0, 1, 4, 1, 5
        };

        Mesh mesh = new Mesh();
        mesh.vertices = corners;
        mesh.normals = normals;
        mesh.triangles = triangles;
        mesh.RecalculateBounds();
        return mesh;
    }
}
