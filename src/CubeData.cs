using UnityEngine;

/// <summary>
/// One particle, laid out as the shaders' struct: 56 bytes, the stride MakeCubes gives its buffers.
/// </summary>
public struct CubeData
{
    public Vector3 position;
    public Vector3 velocity;
    public Vector3 scale;
    public Color color;
    public float mass;
}
