// Stand-in for Unity (UnityEngine) so the mod builds and runs here: only the members the mod calls.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 one => new Vector3(1f, 1f, 1f);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
}

public struct Vector2
{
    public float x, y;
}

public struct Quaternion
{
}

public struct Matrix4x4
{
    public Vector3 position;
    /// <summary>
    /// Rotation and scale are dropped and only the position is kept; Unity's SetTRS builds the full
    /// transform matrix.
    /// </summary>
    public void SetTRS(Vector3 pos, Quaternion q, Vector3 s) => position = pos;
}

public struct Rect
{
    public float x, y, width, height;
}

public static class Mathf
{
    public static float Abs(float f) => Math.Abs(f);
    public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
    public static float Cos(float f) => (float)Math.Cos(f);
    public static float Sin(float f) => (float)Math.Sin(f);
    public static float Sqrt(float f) => (float)Math.Sqrt(f);
    public static float Pow(float f, float p) => (float)Math.Pow(f, p);
    public static int RoundToInt(float f) => (int)Math.Round(f);
}

public class Mesh
{
    public Vector2 size;
}

public class Material
{
    public string name;
}

public static class Graphics
{
    // The calls of the frame being drawn, for the host to read.
    public static List<(Mesh mesh, Vector3 position, Material material)> drawn = new();

    public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) => drawn.Add((mesh, matrix.position, material));
}
