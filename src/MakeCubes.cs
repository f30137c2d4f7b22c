/*
 * Runs a swarm of cubeCount particles on the GPU that are pushed or pulled by forces at the two
 * hand spawners and scaled by audio volume. It also steps a smaller set of particles on the CPU,
 * which drive scene lights and controller vibration. Start can read settings from userprefs.txt,
 * then builds the CPU particles and lights, allocates both compute buffers and uploads the GPU
 * particles; settings must load first because every later step reads them. Each OnRenderObject
 * pushes controller, physics and visual values to the compute shader, dispatches it and draws the
 * points, then steps the CPU particles, moves lights onto some of them and uploads them to
 * cpuBuffer. UpdateCube raises per-particle proximity flags that Update turns into vibration
 * strength and clears, and a menu press restores the GPU particles to their starting state.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class MakeCubes : MonoBehaviour
{
    /// <summary>
    /// Supplies bassVol, midVol, trebleVol and avgVol. In UpdateCube, bassVol scales CPU particle
    /// acceleration and avgVol sets CPU particle size.
    /// </summary>
    public AudioData audio;

    public Material[] materialOptions;
    /// <summary>
    /// LoadData may replace this. The particle buffer is bound only in CreateBuffer, to whichever
    /// material this holds at that time.
    /// </summary>
    public Material mat;

    /// <summary>
    /// Receives cpuBuffer, which holds the CPU particles after each OnRenderObject.
    /// </summary>
    public Material cpuMat;

    /// <summary>
    /// Its CSMain kernel steps the GPU particles in place in cubeBuffer.
    /// </summary>
    public ComputeShader compute;
    /// <summary>
    /// Controller forces act at these Transforms' positions, both on the GPU and in UpdateCube,
    /// while the velocities sent come from the tracked controllers.
    /// </summary>
    public Transform leftSpawner;
    public Transform rightSpawner;
    /// <summary>
    /// Each value gets the trigger amount every frame, halved while grip is held.
    /// </summary>
    public Controller leftCtrl;
    public Controller rightCtrl;

    /// <summary>
    /// Multiplies a controller's force on particles closer than dispersionDistance. Negative values
    /// reverse it there, and 0 cancels it.
    /// </summary>
    [Range(-1, 1)]
    public float dispersionFactor;

    // Local vars
    List<CubeData> cubes;
    /// <summary>
    /// Holds cubeCount GPU particles, written by the compute kernel and read by mat when drawing.
    /// </summary>
    ComputeBuffer cubeBuffer;
    /// <summary>
    /// Sized like cubeBuffer, but only its first cpuCubeCount entries are filled, from cpuCubes, on
    /// each render.
    /// </summary>
    ComputeBuffer cpuBuffer;
    /// <summary>
    /// When false, Start skips userprefs.txt and the Inspector values stand.
    /// </summary>
    public bool loadData = true;

    /// <summary>
    /// Read in Start to size both buffers and in CreateBuffer. Later changes only trim the kept
    /// start list through ClearOldCubes.
    /// </summary>
    [Range(0, 8000000)]
    public int cubeCount = 100000;
    /// <summary>
    /// Controller mass at full trigger. Grip flips its sign and shrinks it to a tenth.
    /// </summary>
    [Range(0, 200)]
    public float controllerForce = 50f;
    /// <summary>
    /// Distance from a spawner inside which dispersionFactor applies.
    /// </summary>
    [Range(0, 1)]
    public float dispersionDistance = 0.1f;
    /// <summary>
    /// Fraction of velocity removed each step. It is sent on as 1 minus this, so 0.005 keeps 99.5%.
    /// </summary>
    [Range(0, 0.01f)]
    public float dampening = 0.005f;
    /// <summary>
    /// Speed cap applied after acceleration, before damping.
    /// </summary>
    [Range(0, 10)]
    public float maxVelocity = 8;
    [Range(0, 10)]
    public float maxForce = 5;
    /// <summary>
    /// minCharge and maxCharge bound each particle's random mass, chosen once at creation and used
    /// as the force multiplier.
    /// </summary>
    [Range(0, 10)]
    public float minCharge = 1;
    [Range(0, 10)]
    public float maxCharge = 5;
    [Range(0, 1)]
    public float shadowStrength = .5f;
    [Range(0, 1)]
    public float minBrightness = 0.3f;
    /// <summary>
    /// Sent to the shader and used as a divisor in UpdateCube. File values are kept at 0.1 or more.
    /// </summary>
    [Range(0, 5)]
    public float lightRadius = 2;
    /// <summary>
    /// CPU particle scale lerps between minSize and maxSize by avgVol. Both are also sent to the
    /// shader.
    /// </summary>
    [Range(0, 0.1f)]
    public float minSize = 0.0015f;
    [Range(0, 0.1f)]
    public float maxSize = 0.025f;
    [Range(0, 5)]
    public float maxSizeDistance = 1;
    [Range(0, 1)]
    public float cubeOpacity = 0.5f;

    // CPU cubes for lighting
    public int cpuCubeCount = 500;
    /// <summary>
    /// Number of scene lights placed on CPU particles, capped at cpuCubeCount in CreateCPUCubes.
    /// </summary>
    public int lightCount = 5;
    /// <summary>
    /// Found in Start, before CreateBuffer binds the buffer to it, and used by every dispatch.
    /// </summary>
    int CSKernel;

    /// <summary>
    /// Distance from a spawner within which a CPU particle raises its vibration flag.
    /// </summary>
    public float hapticProximity = 0.05f;
    /// <summary>
    /// Vibration amount each flagged particle adds. Sums of 1 or more give full strength.
    /// </summary>
    public float hapticPerParticle = 0.01f;
    /// <summary>
    /// Each entry pairs with cpuCubeExtra at the same index, and both arrays are cpuCubeCount long.
    /// </summary>
    CubeData[] cpuCubes;
    ExtraCubeData[] cpuCubeExtra;
    /// <summary>
    /// One light per lightCount, repositioned onto evenly spaced CPU particles every render.
    /// </summary>
    Light[] lights;

    void Start()
    {
        // Must come first: the counts, charges and mat read below may all be set by it.
        if (loadData)
            LoadData();

        // Only needed to calculate position during impulse calculation
        cpuCubes = CreateCPUCubes();

        cubes = new List<CubeData>();
        // 56 bytes is the size of the fields CreateBuffer sets: three Vector3s, a Color and a
        // float (12+12+16+12+4).
        cubeBuffer = new ComputeBuffer(cubeCount, 56);
        cpuBuffer = new ComputeBuffer(cubeCount, 56);
        cpuMat.SetBuffer("bufferPoints", cpuBuffer);

        // Looked up before CreateBuffer, which binds cubeBuffer to this kernel.
        CSKernel = compute.FindKernel("CSMain");

        CreateBuffer();
    }

    void LoadData()
    {
        // Points one folder above Application.dataPath. A missing file throws, the outer catch
        // logs it, and every setting keeps its prior value.
        string path = Application.dataPath + "/../userprefs.txt";

        try
        {
            using (StreamReader sr = new StreamReader(path))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    // Skips blank and comment lines.
                    if (string.IsNullOrEmpty(line) || line.StartsWith("//"))
                        continue;

                    // Splits on ":" and drops empty pieces, so "maxSize:0.02" gives
                    // ["maxSize","0.02"]. Keys are lowercased but not trimmed, so a space before
                    // the colon matches no key. A line of only colons leaves no pieces, so
                    // parts[0] throws and the outer catch stops reading the rest of the file.
                    string[] parts = line.Split(new string[] { ":" }, System.StringSplitOptions.RemoveEmptyEntries);

                    if (parts[0].ToLower().Equals("cubecount"))
                    {
                        try
                        {
                            // A bad number, an overflow or a missing value is caught here, leaving
                            // cubeCount as it was. The log below still runs and shows the value in
                            // effect.
                            cubeCount = (int) Mathf.Clamp(int.Parse(parts[1]), 1, 8000000);
                        }
                        catch (System.Exception)
                        {
                            Debug.Log("Failed setting cubeCount. Current line is " + line);
                        }
                        Debug.Log("Set cubeCount to " + cubeCount);
                    }
                    else if (parts[0].ToLower().Equals("renderstyle"))
                    {
                        // A missing value or an unknown name keeps -1 and selects
                        // materialOptions[0].
                        int id = -1;
                        if (parts.Length < 2)
                            id = -1;
                        else if (parts[1].Trim().ToLower().Equals("points"))
                            id = 0;
                        else if (parts[1].Trim().ToLower().Equals("lines"))
                            id = 1;
                        else if (parts[1].Trim().ToLower().Equals("quads"))
                            id = 2;
                        else if (parts[1].Trim().ToLower().Equals("cubes"))
                            id = 3;

                        if (id > -1)
                        {
                            mat = materialOptions[id];
                            Debug.Log("Set renderStyle to " + materialOptions[id].name);
                        }
                        else
                        {
                            mat = materialOptions[0];
                            Debug.Log("Failed setting render style. Current line is " + line);
                        }
                    }
                    else if (parts[0].ToLower().Equals("antialiasing"))
                    {
                        try
                        {
                            // Clamped to 1..8, then rounded up to the next of 1, 2, 4 or 8: 3
                            // becomes 4, and 6 becomes 8.
                            int samples = (int)Mathf.Clamp(int.Parse(parts[1]), 1, 8);

                            if (samples == 1)
                                QualitySettings.antiAliasing = samples;
                            else if (samples == 2)
                                QualitySettings.antiAliasing = samples;
                            else if (samples <= 4)
                                QualitySettings.antiAliasing = 4;
                            else
                                QualitySettings.antiAliasing = 8;
                        }
                        catch (System.Exception)
                        {
                            Debug.Log("Failed setting anti-aliasing. Current line is " + line);
                        }
                        Debug.Log("Set antialiasing to " + QualitySettings.antiAliasing);
                    }
                    else if (parts[0].ToLower().Equals("controllerforce"))
                    {
                        try
                        {
                            // The float keys all follow this pattern: float.Parse under the
                            // current culture, clamp to a fixed range, and keep the old value on
                            // error.
                            controllerForce = Mathf.Clamp(float.Parse(parts[1]), 0, 200);
                        }
                        catch (System.Exception)
                        {
                            Debug.Log("Failed setting controllerForce. Current line is " + line);
                        }
                        Debug.Log("Set controllerForce to " + controllerForce);
                    }
                    else if (parts[0].ToLower().Equals("dispersiondistance"))
                    {
                        try
                        {
                            dispersionDistance = Mathf.Clamp(float.Parse(parts[1]), 0, 1);
                        }
                        catch (System.Exception)
                        {
                            Debug.Log("Failed setting dispersionDistance. Current line is " + line);
                        }
                        Debug.Log("Set dispersionDistance to " + dispersionDistance);
                    }
                    else if (parts[0].ToLower().Equals("dispersionfactor"))
                    {
                        try
                        {
                            dispersionFactor = Mathf.Clamp(float.Parse(parts[1]), -1, 1);
                        }
                        catch (System.Exception)
                        {
                            Debug.Log("Failed setting dispersionFactor. Current line is " + line);
                        }
                        Debug.Log("Set dispersionFactor to " + dispersionFactor);
                    }
                    else if (parts[0].ToLower().Equals("dampening"))
                    {
                        try
                        {
                            dampening = Mathf.Clamp(float.Parse(parts[1]), 0, 0.01f);
                        }
                        catch (System.Exception)
                        {
                            Debug.Log("Failed setting dampening. Current line is " + line);
                        }
                        Debug.Log("Set dampening to " + dampening);
                    }
                    else if (parts[0].ToLower().Equals("maxvelocity"))
                    {
                        try
                        {
                            maxVelocity = Mathf.Clamp(float.Parse(parts[1]), 0, 10);
                        }
                        catch (System.Exception)
                        {
                            Debug.Log("Failed setting maxVelocity. Current line is " + line);
                        }
                        Debug.Log("Set maxVelocity to " + maxVelocity);
                    }
                    else if (parts[0].ToLower().Equals("mincharge"))
                    {
                        try
                        {
                            minCharge = Mathf.Clamp(float.Parse(parts[1]), 0, 10);
                        }
                        catch (System.Exception)
                        {
                            Debug.Log("Failed setting minCharge. Current line is " + line);
                        }
                        Debug.Log("Set minCharge to " + minCharge);
                    }
                    else if (parts[0].ToLower().Equals("maxcharge"))
                    {
                        try
                        {
                            maxCharge = Mathf.Clamp(float.Parse(parts[1]), 0, 10);
                        }
                        catch (System.Exception)
                        {
                            Debug.Log("Failed setting maxCharge. Current line is " + line);
                        }
                        Debug.Log("Set maxCharge to " + maxCharge);
                    }
                    else if (parts[0].ToLower().Equals("shadowstrength"))
                    {
                        try
                        {
                            shadowStrength = Mathf.Clamp(float.Parse(parts[1]), 0, 1);
                        }
                        catch (System.Exception)
                        {
                            Debug.Log("Failed setting shadowStrength. Current line is " + line);
                        }
                        Debug.Log("Set shadowStrength to " + shadowStrength);
                    }
                    else if (parts[0].ToLower().Equals("minbrightness"))
                    {
                        try
                        {
                            minBrightness = Mathf.Clamp(float.Parse(parts[1]), 0, 1);
                        }
                        catch (System.Exception)
                        {
                            Debug.Log("Failed setting minBrightness. Current line is " + line);
                        }
                        Debug.Log("Set minBrightness to " + minBrightness);
                    }
                    else if (parts[0].ToLower().Equals("lightradius"))
                    {
                        try
                        {
                            // The lower bound is 0.1 rather than 0 because UpdateCube divides
                            // spawner distances by lightRadius.
                            lightRadius = Mathf.Clamp(float.Parse(parts[1]), 0.1f, 5);
                        }
                        catch (System.Exception)
                        {
                            Debug.Log("Failed setting lightRadius. Current line is " + line);
                        }
                        Debug.Log("Set lightRadius to " + lightRadius);
                    }
                    else if (parts[0].ToLower().Equals("minsize"))
                    {
                        try
                        {
                            minSize = Mathf.Clamp(float.Parse(parts[1]), 0, 0.1f);
                        }
                        catch (System.Exception)
                        {
                            Debug.Log("Failed setting minSize. Current line is " + line);
                        }
                        Debug.Log("Set minSize to " + minSize);
                    }
                    else if (parts[0].ToLower().Equals("maxsize"))
                    {
                        try
                        {
                            maxSize = Mathf.Clamp(float.Parse(parts[1]), 0, 0.1f);
                        }
                        catch (System.Exception)
                        {
                            Debug.Log("Failed setting maxSize. Current line is " + line);
                        }
                        Debug.Log("Set maxSize to " + maxSize);
                    }
                    else if (parts[0].ToLower().Equals("maxsizedistance"))
                    {
                        try
                        {
                            // Also kept at 0.1 or more when read from the file.
                            maxSizeDistance = Mathf.Clamp(float.Parse(parts[1]), 0.1f, 5);
                        }
                        catch (System.Exception)
                        {
                            Debug.Log("Failed setting maxSizeDistance. Current line is " + line);
                        }
                        Debug.Log("Set maxSizeDistance to " + maxSizeDistance);
                    }
                    else if (parts[0].ToLower().Equals("cpucubecount"))
                    {
                        try
                        {
                            // Parsed as a float and truncated, so "2.7" gives 2.
                            cpuCubeCount = (int) Mathf.Clamp(float.Parse(parts[1]), 0, 1000);
                        }
                        catch (System.Exception)
                        {
                            Debug.Log("Failed setting cpuCubeCount. Current line is " + line);
                        }
                        Debug.Log("Set cpuCubeCount to " + cpuCubeCount);
                    }
                    else if (parts[0].ToLower().Equals("lightcount"))
                    {
                        try
                        {
                            // Capped at the cpuCubeCount already read; CreateCPUCubes caps it
                            // again, so cpucubecount may also come after lightcount in the file.
                            lightCount = (int) Mathf.Clamp(float.Parse(parts[1]), 0, cpuCubeCount);
                        }
                        catch (System.Exception)
                        {
                            Debug.Log("Failed setting lightCount. Current line is " + line);
                        }
                        Debug.Log("Set lightCount to " + lightCount);
                    }
                    else
                    {
                        // Unknown keys are logged and skipped, and reading continues.
                        Debug.Log("Found unusual pieces[0] value of " + parts[0] + ", line is " + line);
                    }
                }
                sr.Close();
            }
        }
        catch (System.Exception ex)
        {
            // Catches file-open errors and anything thrown outside the per-key try blocks. The
            // return skips the success log, while settings applied before the failing line remain.
            Debug.Log("Encountered exception during loading " + path + ": " + ex.Message);
            return;
        }

        Debug.Log("Successfully read userprefs.txt");
    }

    void Update()
    {
        // Trims the kept start list only when cubeCount has dropped below its length.
        ClearOldCubes();

        float leftSum = 0f;
        float rightSum = 0f;
        // Reads and clears flags that UpdateCube set during rendering, so each flagged particle
        // adds hapticPerParticle once.
        for (int i = 0; i < cpuCubes.Length; i++)
        {
            if (cpuCubeExtra[i].proxToggleL)
            {
                leftSum += hapticPerParticle;
                cpuCubeExtra[i].proxToggleL = false;
            }
            if (cpuCubeExtra[i].proxToggleR)
            {
                rightSum += hapticPerParticle;
                cpuCubeExtra[i].proxToggleR = false;
            }
        }

        // Mathf.Lerp clamps the sum to 0..1 before scaling. With hapticPerParticle 0.01, ten
        // flagged particles give 0.1, or 399; a hundred or more give 3999.
        if (leftSum > 0)
            ViveInput.SendVibrationLeft((ushort) Mathf.Lerp(0, 3999, leftSum));
        if (rightSum > 0)
            ViveInput.SendVibrationRight((ushort) Mathf.Lerp(0, 3999, rightSum));

        // A menu press on either controller restores the GPU particles' starting state.
        if (ViveInput.Right.Buttons.Menu.Equals(ButtonState.PressDown) ||
            ViveInput.Left.Buttons.Menu.Equals(ButtonState.PressDown))
        {
            Reset();
        }
    }

    void CreateBuffer()
    {
        // Each particle starts inside a 0.5-radius sphere centred at (0,1.2,0), with a tiny
        // velocity toward the world origin: (0,1.2,0) gets (0,-0.00012,0).
        for (int i = 0; i < cubeCount; i++)
        {
            CubeData data = new CubeData();

            Vector3 position = new Vector3(0, 1.2f, 0) + Random.insideUnitSphere * 0.5f;
            data.position = position;

            Vector3 scale = Vector3.one * Random.Range(0.001f, 0.002f);
            data.scale = scale;

            // The colour lies on the cyan–magenta blend, and the mass is drawn from
            // minCharge..maxCharge.
            Color color = Color.Lerp(Color.cyan, Color.magenta, Random.Range(0f, 1f));
            data.color = color;

            Vector3 vel = -data.position * 0.0001f;
            data.velocity = vel;

            data.mass = Random.Range(minCharge, maxCharge);

            // The list keeps these starting values. Nothing here reads GPU results back into it,
            // which is what Reset relies on.
            cubes.Add(data);
        }

        cubeBuffer.SetData(cubes.ToArray());
        // Binding the same buffer to the kernel and to mat lets the draw read what the kernel
        // wrote, with no copy to the CPU.
        compute.SetBuffer(CSKernel, "outputBuffer", cubeBuffer);
        mat.SetBuffer("bufferPoints", cubeBuffer);
    }

    CubeData[] CreateCPUCubes()
    {
        // Uses the same set-up as CreateBuffer but fresh random values, so the CPU particles are
        // their own set. The field is assigned here before Start assigns the return value.
        cpuCubes = new CubeData[cpuCubeCount];

        for (int i = 0; i < cpuCubeCount; i++)
        {
            CubeData data = new CubeData();

            Vector3 position = new Vector3(0, 1.2f, 0) + Random.insideUnitSphere * 0.5f;
            data.position = position;

            Vector3 scale = Vector3.one * Random.Range(0.001f, 0.002f);
            data.scale = scale;

            Color color = Color.Lerp(Color.cyan, Color.magenta, Random.Range(0f, 1f));
            data.color = color;

            Vector3 vel = -data.position * 0.0001f;
            data.velocity = vel;

            data.mass = Random.Range(minCharge, maxCharge);

            cpuCubes[i] = data;
        }

        // Create additional info
        cpuCubeExtra = new ExtraCubeData[cpuCubeCount];
        // Both flags start clear; UpdateCube sets them and Update reads them.
        for (int i = 0; i < cpuCubeExtra.Length; i++)
        {
            ExtraCubeData extraData = new ExtraCubeData();
            extraData.proxToggleL = false;
            extraData.proxToggleR = false;

            cpuCubeExtra[i] = extraData;
        }

        // Make lights based on CPU cubes
        GameObject lightContainer = new GameObject("Lights");
        // Lights are created once here and are never destroyed or resized if lightCount changes
        // later. There is at most one light per CPU particle.
        lightCount = (int) Mathf.Min(lightCount, cpuCubeCount);
        // Sized after the clamp above, so there is never more than one light per CPU particle.
        lights = new Light[lightCount];

        for (int i = 0; i < lights.Length; i++)
        {
            // Each light is a child of the "Lights" object; its position and colour come from its
            // particle on each render.
            GameObject lightContainerChild = new GameObject("Light_" + i);
            lightContainerChild.transform.parent = lightContainer.transform;
            lights[i] = lightContainerChild.AddComponent<Light>();
            // Range and intensity are fixed here and not taken from lightRadius.
            lights[i].range = 2;
            lights[i].intensity = 0.3f;
        }

        return cpuCubes;
    }

    void Reset()
    {
        // Overwrites all GPU particles with the kept start list. CPU particles keep moving from
        // where they are.
        cubeBuffer.SetData(cubes.ToArray());
    }

    void ClearOldCubes()
    {
        // Removes from the front, so the earliest added entries go first.
        while (cubes.Count > cubeCount)
            cubes.RemoveAt(0);
    }

    void OnRenderObject()
    {
        // All values are set before Dispatch so the kernel sees this frame's controller, physics
        // and audio state. Unity calls this after each camera renders, so several cameras step the
        // particles several times per frame.
        SetControllerData();
        SetPhysicsData();
        SetVisualData();

        // Passes StaticFPS.frameRate, 90 by default. UpdateCube uses its reciprocal, about 0.0111
        // s, as its step.
        compute.SetFloat("timePerFrame", StaticFPS.frameRate);

        // 20×20×20 gives 8000 thread groups; the threads per group are set in the shader.
        compute.Dispatch(CSKernel, 20, 20, 20);

        mat.SetPass(0);
        // Draws one point per buffer element, cubeCount in all.
        Graphics.DrawProcedural(MeshTopology.Points, cubeBuffer.count);

        // Do calculations already done in GPU again for CPU
        for (int i = 0; i < cpuCubes.Length; i++)
        {
            UpdateCube(ref cpuCubes[i], ref cpuCubeExtra[i]);

            if (lightCount == 0)
                continue;

            // Lights are spaced evenly across the CPU particles. With 500 particles and 5 lights,
            // particles 0, 100, ... 400 carry the lights. CreateCPUCubes keeps lightCount at
            // most cpuCubeCount, so the divisor is at least 1.
            int lightIndex = i / (cpuCubeCount / lightCount);
            // With 500 particles and 3 lights the step is 166, so particles 0, 166 and 332 carry
            // lights 0, 1 and 2. Particle 498 also passes the modulo test but gives index 3, which
            // the length check rejects.
            if (i % (cpuCubeCount / lightCount) == 0 && lightIndex < lights.Length)
            {
                lights[lightIndex].transform.position = cpuCubes[i].position;
                lights[lightIndex].color = cpuCubes[i].color;
            }
        }

        // Uploaded after every CPU particle has stepped, so cpuMat sees this frame's results.
        cpuBuffer.SetData(cpuCubes);
    }

    void SetControllerData()
    {
        // Controller Right
        compute.SetVector("controllerPositionR", new Vector4(rightSpawner.position.x, rightSpawner.position.y, rightSpawner.position.z));
        // The three-argument Vector4 leaves w at 0.
        compute.SetVector("controllerVelocityR", new Vector4(ViveInput.Right.Velocity.x, ViveInput.Right.Velocity.y, ViveInput.Right.Velocity.z));
        // Mass is trigger × controllerForce, times -0.1 while grip is held. Trigger 0.5 and force
        // 50 give 25, or -2.5 with grip; UpdateCube repeats this formula.
        compute.SetFloat("controllerMassR",
            (ViveInput.Right.Buttons.Grip.Equals(ButtonState.Pressed) ? -0.1f : 1f) *
            controllerForce *
            ViveInput.Right.TriggerAxis
        );

        // Controller visual
        rightCtrl.value = (ViveInput.Right.Buttons.Grip.Equals(ButtonState.Pressed) ? 0.5f : 1f) *
        ViveInput.Right.TriggerAxis;

        // Controller Left
        compute.SetVector("controllerPositionL", new Vector4(leftSpawner.position.x, leftSpawner.position.y, leftSpawner.position.z));
        compute.SetVector("controllerVelocityL", new Vector4(ViveInput.Left.Velocity.x, ViveInput.Left.Velocity.y, ViveInput.Left.Velocity.z));
        compute.SetFloat("controllerMassL",
            (ViveInput.Left.Buttons.Grip.Equals(ButtonState.Pressed) ? -0.1f : 1f) *
            controllerForce *
            ViveInput.Left.TriggerAxis
        );

        // Controller visual
        leftCtrl.value = (ViveInput.Left.Buttons.Grip.Equals(ButtonState.Pressed) ? 0.5f : 1f) *
        ViveInput.Left.TriggerAxis;

        // HMD
        compute.SetVector("controllerPositionH", new Vector4(ViveInput.HMD.Position.x, ViveInput.HMD.Position.y, ViveInput.HMD.Position.z));
        compute.SetFloat("controllerMassH", 0f);
    }

    void SetPhysicsData()
    {
        compute.SetFloat("dispersionDistance", dispersionDistance);
        compute.SetFloat("dispersionFactor", dispersionFactor);
        // Sent as the fraction kept, so the default 0.005 becomes 0.995.
        compute.SetFloat("dampening", 1f - dampening);
        compute.SetFloat("maxVelocity", maxVelocity);
        compute.SetFloat("maxForce", maxForce);
    }

    void SetVisualData()
    {
        mat.SetFloat("_ShadowStrength", shadowStrength);

        // Audio levels are read fresh from AudioData on each render.
        compute.SetFloat("bassAudio", audio.bassVol);
        compute.SetFloat("midAudio", audio.midVol);
        compute.SetFloat("trebleAudio", audio.trebleVol);
        compute.SetFloat("avgAudio", audio.avgVol);

        compute.SetFloat("minBrightness", minBrightness);
        compute.SetFloat("lightRadius", lightRadius);
        compute.SetFloat("minSize", minSize);
        compute.SetFloat("maxSize", maxSize);
        compute.SetFloat("maxSizeDistance", maxSizeDistance);
    }

    void OnDestroy()
    {
        cubeBuffer.Release();
        cubeBuffer.Dispose();
        cpuBuffer.Release();
        cpuBuffer.Dispose();
    }

    void UpdateCube(ref CubeData curCube, ref ExtraCubeData curCubeExtra)
    {
        // Recomputes both controller masses per particle with the same formula as
        // SetControllerData.
        Vector3 controllerPosR = rightSpawner.position;
        float controllerMassR = (ViveInput.Right.Buttons.Grip.Equals(ButtonState.Pressed) ? -0.1f : 1f) *
                    controllerForce *
                    ViveInput.Right.TriggerAxis;
        Vector3 controllerPosL = leftSpawner.position;
        float controllerMassL = (ViveInput.Left.Buttons.Grip.Equals(ButtonState.Pressed) ? -0.1f : 1f) *
                    controllerForce *
                    ViveInput.Left.TriggerAxis;

        // The local shadows the field, hence this.dampening; like the shader value, it is the
        // fraction kept.
        float dampening = 1f - this.dampening;

        Vector3 toL = controllerPosL - curCube.position;
        Vector3 toR = controllerPosR - curCube.position;
        float distL = Vector3.Magnitude(toL);
        float distR = Vector3.Magnitude(toR);

        // Combines a fixed constant with this particle's mass.
        float C = 0.000006674f * curCube.mass;
        // A fixed step from StaticFPS.frameRate rather than measured frame time: 90 gives about
        // 0.0111 s.
        float deltaTime = 1f / StaticFPS.frameRate;

        /* Newton's Law of Universal Gravity
        Fg = G * ((m1 * m2) / d^2) */
        Vector3 forceL = C * controllerMassL * toL / (distL * distL);
        // Because toL and toR are not normalized, force falls as 1/distance. Particle mass 3,
        // controller mass 25 and distance 0.5 give 6.674e-6×3×25/0.5 ≈ 0.001, directed toward the
        // spawner for positive mass.
        Vector3 forceR = C * controllerMassR * toR / (distR * distR);
        // Inside dispersionDistance the force is scaled, and a negative dispersionFactor turns
        // attraction into repulsion near the spawner.
        if (distL < dispersionDistance)
        {
            forceL *= dispersionFactor;
        }
        if (distR < dispersionDistance)
        {
            forceR *= dispersionFactor;
        }

        // Final Result
        curCube.velocity += (forceL + forceR) * (audio.bassVol * 3f);
        // Acceleration is scaled by triple bass volume, so without bass the particles drift and
        // slow only by damping. Position moves with the new velocity before the cap and damping,
        // which then affect the next step.
        curCube.position += curCube.velocity * deltaTime;

        // Limit speeds
        if (Vector3.Magnitude(curCube.velocity) > maxVelocity)
        {
            // Keeps the direction and sets the length to maxVelocity.
            curCube.velocity = Vector3.Normalize(curCube.velocity) * maxVelocity;
        }

        // Damping comes after the cap, so with defaults the stored speed ends at most 0.995 ×
        // maxVelocity.
        curCube.velocity *= dampening;

        // Light variables
        float brightness = Mathf.Min(1f, Mathf.Max(minBrightness, 1f - distR / lightRadius + (1 - distL / lightRadius)));
        Vector3 norm = curCube.velocity.normalized;
        // Maps each velocity direction component from -1..1 to 0..1: moving along +y gives (0.5,
        // 1, 0.5) before the red check.
        Color col = new Color(norm.x * 0.5f + 0.5f, norm.y * 0.5f + 0.5f, norm.z * 0.5f + 0.5f, 1f);
        if (Vector4.Magnitude(new Vector4(col.r, col.g, col.b, col.a)) > 0.8f)
            col.r = 1 - col.r;

        // Color
        if (Vector3.Magnitude(curCube.velocity) != 0f)
        {
            // A stopped particle keeps its last colour instead of the fixed one a zero direction
            // would give.
            curCube.color = col;
        }

        // Sizes
        curCube.scale = Vector3.one * Mathf.Lerp(minSize, maxSize, audio.avgVol);

        // Turn the haptic delay on/off
        if (Vector3.Magnitude(curCube.position - controllerPosR) < hapticProximity && !curCubeExtra.proxToggleR)
        {
            // The flag is set only when the particle is near and the flag was clear; otherwise it
            // is cleared. Update clears set flags each frame, so a particle that stays near is set
            // again on the next render.
            curCubeExtra.proxToggleR = true;
        }
        else
        {
            curCubeExtra.proxToggleR = false;
        }

        // The left side follows the same rule using leftSpawner.
        if (Vector3.Magnitude(curCube.position - controllerPosL) < hapticProximity && !curCubeExtra.proxToggleL)
        {
            curCubeExtra.proxToggleL = true;
        }
        else
        {
            curCubeExtra.proxToggleL = false;
        }
    }
}
