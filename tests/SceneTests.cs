/*
 * Builds the example scene from a userprefs text, drives it frame by frame through the static
 * ViveInput and AudioListener.output, and checks the outcome through public fields, private fields
 * read by reflection, buffer contents copied out with GetData, and the values the stub
 * ComputeShader and Material record for each name. Start resets the static state before it builds
 * a scene, so each test begins from a Vive at rest and silence whatever ran before it.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

// One class, so the tests that share the engine's and the Vive's static state run one at a time.
public class SceneTests
{
    /// <summary>
    /// Builds the example's scene with prefs as userprefs.txt and a Vive at rest, and starts it.
    /// </summary>
    static Scene Start(string prefs)
    {
        // Each call gets its own temporary folder, and userprefs.txt sits in that folder, beside
        // the Assets folder that dataPath names, not inside it.
        string folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, "userprefs.txt"), prefs);
        Application.dataPath = folder + "/Assets";
        // The devices are replaced rather than edited, since earlier tests leave positions,
        // triggers and buttons set on the shared ones.
        ViveInput.Left = new ViveDevice();
        ViveInput.Right = new ViveDevice();
        ViveInput.HMD = new ViveDevice();
        ViveInput.LastVibrationLeft = 0;
        ViveInput.LastVibrationRight = 0;
        // An empty output makes GetSpectrumData window no samples, so every bin is 0.
        AudioListener.output = new float[0];

        // The reset above must come first: the scene's scripts read the prefs and the Vive when
        // Start is sent.
        Scene scene = new Scene();
        scene.Send("Start");
        return scene;
    }

    static T Private<T>(object target, string field)
    {
        // The cast throws if the field holds another type.
        return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    static float[] Tone(float hz)
    {
        // 1024 samples fill exactly the n = 2 * 512 samples AudioData's spectrum reads, with bins
        // 24000 / 512 = 46.875 Hz wide.
        float[] samples = new float[1024];
        for (int i = 0; i < samples.Length; i++)
            samples[i] = 0.5f * Mathf.Sin(2 * System.MathF.PI * hz * i / 48000f);
        return samples;
    }

    [Fact]
    public void SettingsAreClampedMappedAndBadLinesSkipped()
    {
        // Debug.Log writes to the console, so capturing it lets the test check the messages logged
        // for bad lines.
        StringWriter log = new StringWriter();
        System.Console.SetOut(log);
        MakeCubes cubes = Start(string.Join("\n",
            "// settings under test",
            "cubecount: 1000",
            "controllerforce: 500",
            "renderstyle: lines",
            "antialiasing: 3",
            "maxvelocity: fast",
            " ",
            "mincharge: 2",
            "colour: blue",
            "maxcharge: 3",
            "cpucubecount: 20",
            "lightcount: 50")).cubes;

        // Expected: force 500 held to 200, antialiasing 3 becomes 4, the unparsable maxvelocity
        // keeps 8 and is logged, the unknown key is logged, and lightcount 50 ends at the 20 CPU
        // particles given before it.
        Assert.Equal(200f, cubes.controllerForce);
        Assert.Same(cubes.materialOptions[1], cubes.mat);
        Assert.Equal(4, QualitySettings.antiAliasing);
        Assert.Equal(8f, cubes.maxVelocity);
        Assert.Contains("Failed setting maxVelocity", log.ToString());
        Assert.Contains("Found unusual pieces[0] value of colour", log.ToString());
        Assert.Equal(2f, cubes.minCharge);
        Assert.Equal(3f, cubes.maxCharge);
        Assert.Equal(20, cubes.lightCount);

        // With the counts in the other order, 5 lights still end as 2, so the limit does not
        // depend on line order.
        Scene reordered = Start("lightcount: 5\ncpucubecount: 2");
        reordered.Frame();
        Light[] lights = Private<Light[]>(reordered.cubes, "lights");
        Assert.Equal(2, lights.Length);
        Assert.Equal(Private<CubeData[]>(reordered.cubes, "cpuCubes")[1].position, lights[1].transform.position);
    }

    [Fact]
    public void StartBuildsTheCloudInTheBufferShaderAndMaterialShare()
    {
        Scene scene = Start("cubecount: 1000");

        // The same buffer object must be bound on both the compute shader and the drawing
        // material.
        ComputeBuffer buffer = (ComputeBuffer)scene.cubes.compute.values["outputBuffer"];
        Assert.Same(buffer, scene.cubes.mat.values["bufferPoints"]);
        CubeData[] cubes = new CubeData[buffer.count];
        buffer.GetData(cubes);
        Assert.Equal(1000, cubes.Length);
        Assert.All(cubes, cube =>
        {
            Assert.InRange(Vector3.Magnitude(cube.position - new Vector3(0, 1.2f, 0)), 0f, 0.50001f);
            Assert.InRange(cube.mass, 1f, 5f);
        });
        // Only cubecount is given, so 500 CPU particles and 5 lights are what Start uses when
        // those keys are absent.
        Assert.Equal(500, Private<CubeData[]>(scene.cubes, "cpuCubes").Length);
        Assert.Equal(5, Private<Light[]>(scene.cubes, "lights").Length);
    }

    /// <summary>
    /// Holds the right trigger 0.3 from CPU particle 0, bass playing, for 20 frames; gives how much
    /// farther from the hand (negative: nearer) the particle ends.
    /// </summary>
    static float MovedFromRightHand(Scene scene, ButtonState grip)
    {
        // Positions are read through this array after the frames, which relies on the field
        // keeping the same array object.
        CubeData[] cpu = Private<CubeData[]>(scene.cubes, "cpuCubes");
        Vector3 hand = cpu[0].position + new Vector3(0.3f, 0, 0);
        // Scene.Frame copies this position onto the right controller's transform each frame.
        ViveInput.Right.Position = hand;
        ViveInput.Right.TriggerAxis = 1;
        ViveInput.Right.Buttons.Grip = grip;
        AudioListener.output = Tone(100);
        for (int i = 0; i < 20; i++)
            scene.Frame();
        // For example, a particle that ends 0.25 from the hand gives 0.25 - 0.3 = -0.05.
        return Vector3.Magnitude(cpu[0].position - hand) - 0.3f;
    }

    [Fact]
    public void FramePullsWithTriggerPushesWithGripCapsSpeedAndMovesLights()
    {
        Scene pulled = Start("cubecount: 1000");
        Assert.True(MovedFromRightHand(pulled, ButtonState.Released) < -0.001f);
        Assert.Equal(50f, (float)pulled.cubes.compute.values["controllerMassR"]);
        Assert.Equal(pulled.audio.bassVol, (float)pulled.cubes.compute.values["bassAudio"]);
        // The test expects a full trigger to show 1 on the controller and a held grip to show 0.5,
        // as checked at the end.
        Assert.Equal(1f, pulled.cubes.rightCtrl.value);
        CubeData[] cpu = Private<CubeData[]>(pulled.cubes, "cpuCubes");
        Assert.True(cpu[0].scale.x > pulled.cubes.minSize);
        Light light = Private<Light[]>(pulled.cubes, "lights")[0];
        Assert.Equal(cpu[0].position, light.transform.position);
        Assert.Equal(cpu[0].color, light.color);

        // One more frame with a tiny cap must bring every CPU particle's speed within 0.01.
        pulled.cubes.maxVelocity = 0.01f;
        pulled.Frame();
        Assert.All(cpu, cube => Assert.InRange(Vector3.Magnitude(cube.velocity), 0f, 0.01f));

        Scene pushed = Start("cubecount: 1000");
        Assert.True(MovedFromRightHand(pushed, ButtonState.Pressed) > 0.0001f);
        Assert.Equal(0.5f, pushed.cubes.rightCtrl.value);
    }

    [Fact]
    public void HapticsPulseOnlyTheControllerNearAParticle()
    {
        Scene scene = Start("cubecount: 1000");
        // The left device stays at the origin, so it should send no pulse; two frames are run, as
        // ExtraCubeData records nearness from the last render.
        ViveInput.Right.Position = Private<CubeData[]>(scene.cubes, "cpuCubes")[0].position + new Vector3(0.01f, 0, 0);

        scene.Frame();
        scene.Frame();

        Assert.True(ViveInput.LastVibrationRight > 0);
        Assert.Equal(0, ViveInput.LastVibrationLeft);
    }

    [Fact]
    public void MenuWritesTheStartingCloudBack()
    {
        Scene scene = Start("cubecount: 1000");
        ComputeBuffer buffer = (ComputeBuffer)scene.cubes.mat.values["bufferPoints"];
        CubeData[] start = new CubeData[buffer.count];
        buffer.GetData(start);
        // Zeroing the buffer first means that matching data afterwards can only come from the
        // starting cloud being written back.
        buffer.SetData(new CubeData[buffer.count]);

        ViveInput.Left.Buttons.Menu = ButtonState.PressDown;
        // Only the cloud gets Update, so no other script runs in between.
        scene.cloud.SendMessage("Update");

        CubeData[] now = new CubeData[buffer.count];
        buffer.GetData(now);
        Assert.Equal(start, now);
    }

    [Fact]
    public void OnDestroyReleasesBothBuffers()
    {
        Scene scene = Start("cubecount: 1000");

        scene.Send("OnDestroy");

        Assert.False(((ComputeBuffer)scene.cubes.compute.values["outputBuffer"]).IsValid());
        Assert.False(((ComputeBuffer)scene.cubes.cpuMat.values["bufferPoints"]).IsValid());
    }

    [Fact]
    public void AudioMeasuresTheBandOfWhatPlays()
    {
        // A standalone object with no Scene, so only AudioData reacts.
        AudioData audio = new GameObject("Audio").AddComponent<AudioData>();
        int Loudest(float[] playing)
        {
            AudioListener.output = playing;
            audio.gameObject.SendMessage("Update");
            Assert.Equal((audio.bassVol + audio.midVol + audio.trebleVol) / 3f, audio.avgVol, 5);
            float[] bands = { audio.bassVol, audio.midVol, audio.trebleVol };
            return System.Array.IndexOf(bands, bands.Max());
        }

        // 100 Hz lands near bin 2 (under 250 Hz, bass), 1000 Hz near bin 21 (mid), 10000 Hz near
        // bin 213 (at or above 4000 Hz, treble).
        Assert.Equal(0, Loudest(Tone(100)));
        Assert.Equal(1, Loudest(Tone(1000)));
        Assert.Equal(2, Loudest(Tone(10000)));
        // Silence must give all three bands 0.
        Loudest(new float[1024]);
        Assert.Equal(0f, audio.bassVol + audio.midVol + audio.trebleVol);
    }

    [Fact]
    public void ProbeStaysOnTheHeadsetWithItsBoxAnchored()
    {
        Scene scene = Start("cubecount: 1000");
        ViveInput.HMD.Position = new Vector3(1, 1.5f, -0.5f);

        scene.Frame();

        Assert.Equal(new Vector3(1, 1.5f, -0.5f), scene.probe.transform.position);
        // The box's world centre, position plus center, is (0, 2.5, 0).
        Assert.Equal(new Vector3(-1, 1, 0.5f), scene.reflectionProbe.center);
    }

    [Fact]
    public void PipeAddsPairedPointsAtTheRightControllerAndDrifts()
    {
        Scene scene = Start("cubecount: 1000");
        Vector3[] hand = { new Vector3(0, 1, 0), new Vector3(0.5f, 1, 0), new Vector3(1, 1, 0) };

        foreach (Vector3 position in hand)
        {
            ViveInput.Right.Position = position;
            scene.Frame();
        }

        ComputeBuffer buffer = (ComputeBuffer)scene.testPipe.mat.values["bufferPoints"];
        PipeData[] points = new PipeData[buffer.count];
        buffer.GetData(points);
        // Three frames give five points: the first position once, then each later position twice.
        Assert.Equal(new[] { hand[0], hand[1], hand[1], hand[2], hand[2] }, points.Select(point => point.position));
        Assert.NotEqual(Vector3.zero, scene.pipe.transform.position);
    }

    [Fact]
    public void ComputeRunnerFindsItsKernelAtStart()
    {
        GameObject runner = new GameObject("Compute Runner");
        // The shader has only the kernel "Other"; the stub invokes with DoNotWrapExceptions, so
        // FindKernel's ArgumentException arrives unwrapped.
        runner.AddComponent<RunComputeShader>().shader = new ComputeShader("Other");

        Assert.Throws<System.ArgumentException>(() => runner.SendMessage("Start"));
    }

    [Fact]
    public void BufferStridesMatchTheStructs()
    {
        // CubeData is 3 Vector3 (36) + Color (16) + float (4) = 56 bytes; PipeData is Color (16) +
        // Vector3 (12) + Vector4 (16) + float (4) + Vector3 (12) = 60.
        Assert.Equal(56, Marshal.SizeOf<CubeData>());
        Assert.Equal(60, Marshal.SizeOf<PipeData>());
    }
}
