using UnityEngine;

public class RunComputeShader : MonoBehaviour
{
    public ComputeShader shader;

    // Use this for initialization
    void Start()
    {
        RunShader();
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Creates a random-write 256x256 texture. Nothing dispatches the kernel or keeps the texture.
    /// </summary>
    void RunShader()
    {
        int kernelHandle = shader.FindKernel("CSMain");

        RenderTexture tex = new RenderTexture(256, 256, 24);
        tex.enableRandomWrite = true;
        tex.Create();
    }
}
