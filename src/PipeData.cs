using UnityEngine;

/// <summary>
/// One point of the pipe, laid out as the shader's struct: 60 bytes, TestPipe's stride.
/// </summary>
public struct PipeData
{
    public Color color;
    public Vector3 position;
    public Vector4 rotation;
    public float time;
    public Vector3 speed;
}
