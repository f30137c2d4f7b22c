/*
 * Records a trail of right-controller samples, one per frame, and draws it as line segments from a
 * compute buffer. Update appends a sample with position, a rotation along the step from the
 * previous sample, a colour cycling red to cyan about every 12.6 seconds, and scaled velocity,
 * then rebuilds the buffer to the list's length. OnRenderObject uploads and draws it.
 */
using UnityEngine;
using System.Collections.Generic;

public class TestPipe : MonoBehaviour
{

    public Material mat;
    ComputeBuffer buffer;
    List<PipeData> data;
    List<Vector3> speeds;

    // Use this for initialization
    void Start()
    {
        data = new List<PipeData>();
        speeds = new List<Vector3>();
        buffer = new ComputeBuffer(65535, 60);
    }

    // Update is called once per frame
    void Update()
    {
        PipeData pData = new PipeData();
        pData.color = Color.Lerp(Color.red, Color.cyan, (Mathf.Sin(Time.time * 0.5f) * 0.5f + 0.5f));
        pData.position = ViveInput.Right.Position;
        pData.rotation = Q2V(Quaternion.LookRotation(data.Count > 0 ? ViveInput.Right.Position - data[data.Count - 1].position : ViveInput.Right.Forward, ViveInput.Right.Up));
        pData.time = Time.time;
        pData.speed = ViveInput.Right.Velocity * 0.4f;
        data.Add(pData);

        // From the second frame each sample is stored twice, so the list reads p1,p2,p2,p3,p3.
        // Lines topology pairs these into connected segments p1–p2 and p2–p3.
        if (data.Count % 2 == 0)
            data.Add(pData);

        if (buffer != null)
            buffer.Release();
        buffer = new ComputeBuffer(data.Count, 60);

        // Demo stuff
        transform.position += transform.forward * Time.deltaTime;
        transform.Rotate(13f * Time.deltaTime, -10f * Time.deltaTime, 20f * Time.deltaTime);
    }

    void OnRenderObject()
    {
        buffer.SetData(data.ToArray());

        mat.SetPass(0);
        mat.SetBuffer("bufferPoints", buffer);
        Graphics.DrawProcedural(MeshTopology.Lines, buffer.count);
    }

    void OnDestroy()
    {
        buffer.Release();
        buffer.Dispose();
    }

    Vector4 Q2V(Quaternion input)
    {
        return new Vector4(input.x, input.y, input.z, input.w);
    }
}
