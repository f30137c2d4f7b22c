using UnityEngine;

/// <summary>
/// The scene as the editor would load it, and the engine's part in running it: the objects with
/// their scripts and the references set in the inspector, messages sent to every script, and
/// frames in which the controllers' tracked objects follow the Vive.
/// </summary>
public class Scene
{
    public GameObject cloud = new GameObject("Cloud");
    public GameObject leftController = new GameObject("Controller (left)");
    public GameObject rightController = new GameObject("Controller (right)");
    public GameObject probe = new GameObject("Reflection Probe");
    public GameObject pipe = new GameObject("Pipe");
    public GameObject runner = new GameObject("Compute Runner");

    public AudioData audio;
    public MakeCubes cubes;
    public ReflectionProbe reflectionProbe;
    public TestPipe testPipe;

    public Scene()
    {
        audio = cloud.AddComponent<AudioData>();
        cubes = cloud.AddComponent<MakeCubes>();
        cubes.audio = audio;
        cubes.materialOptions = new Material[]
        {
            new Material { name = "points" },
            new Material { name = "lines" },
            new Material { name = "quads" },
            new Material { name = "cubes" }
        };
        cubes.mat = cubes.materialOptions[0];
        cubes.cpuMat = new Material { name = "cpu" };
        cubes.compute = new ComputeShader("CSMain");
        cubes.leftSpawner = leftController.transform;
        cubes.rightSpawner = rightController.transform;
        cubes.leftCtrl = leftController.AddComponent<Controller>();
        cubes.rightCtrl = rightController.AddComponent<Controller>();

        reflectionProbe = probe.AddComponent<ReflectionProbe>();
        probe.AddComponent<ReflectionProbeFollow>();

        testPipe = pipe.AddComponent<TestPipe>();
        testPipe.mat = new Material { name = "pipe" };

        runner.AddComponent<RunComputeShader>().shader = new ComputeShader("CSMain");
    }

    public void Send(string message)
    {
        foreach (GameObject gameObject in new GameObject[] { cloud, leftController, rightController, probe, pipe, runner })
            gameObject.SendMessage(message);
    }

    /// <summary>
    /// One frame at the fixed frame rate: time moves on, the tracked controllers take the Vive's
    /// positions, then every script gets Update and OnRenderObject.
    /// </summary>
    public void Frame()
    {
        Time.deltaTime = 1f / StaticFPS.frameRate;
        Time.time += Time.deltaTime;
        leftController.transform.position = ViveInput.Left.Position;
        rightController.transform.position = ViveInput.Right.Position;
        Send("Update");
        Send("OnRenderObject");
    }
}
