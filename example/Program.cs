using UnityEngine;

/// <summary>
/// Plays Unity and the Vive for the scripts: starts the scene, runs three seconds of frames with
/// the headset, both controllers and a bass-heavy tone moving, then destroys it.
/// </summary>
public class Program
{
    static void Main()
    {
        Scene scene = new Scene();
        scene.Send("Start");

        int frames = (int)(3 * StaticFPS.frameRate);
        for (int frame = 0; frame < frames; frame++)
        {
            float t = frame / StaticFPS.frameRate;

            // The headset walks slowly round the cloud.
            ViveInput.HMD.Position = new Vector3(1.5f * Mathf.Sin(0.5f * t), 1.7f, 1.5f * Mathf.Sin(0.5f * t + 1.5708f));

            // The right controller sweeps through the cloud's centre, its trigger held.
            ViveInput.Right.Position = new Vector3(0.6f * Mathf.Sin(3f * t), 1.2f, 0);
            ViveInput.Right.Velocity = new Vector3(1.8f * Mathf.Sin(3f * t + 1.5708f), 0, 0);
            ViveInput.Right.TriggerAxis = 1;
            ViveInput.Right.Buttons.Menu = frame == frames - 20 ? ButtonState.PressDown : ButtonState.Released;

            // The left controller stays still, its trigger half pulled and, in the last second,
            // its grip held.
            ViveInput.Left.Position = new Vector3(-0.4f, 1.2f, 0.4f);
            ViveInput.Left.TriggerAxis = 0.5f;
            ViveInput.Left.Buttons.Grip = frame >= frames - StaticFPS.frameRate ? ButtonState.Pressed : ButtonState.Released;

            // A bass-heavy tone: 80 Hz swelling and fading 1.25 times a second, with a little of
            // 1000 Hz.
            float[] tone = new float[1024];
            for (int i = 0; i < tone.Length; i++)
            {
                float s = t + i / 48000f;
                tone[i] = (0.3f + 0.25f * Mathf.Sin(7.854f * t)) * Mathf.Sin(502.65f * s) + 0.05f * Mathf.Sin(6283.2f * s);
            }
            AudioListener.output = tone;

            scene.Frame();

            if ((frame + 1) % (int)StaticFPS.frameRate == 0)
                Print(scene);
        }

        scene.Send("OnDestroy");
    }

    static void Print(Scene scene)
    {
        string lights = "";
        foreach (Light light in Object.FindObjectsOfType<Light>())
            lights += " " + light.transform.position + " " + light.color;

        System.Console.WriteLine("t=" + Time.time.ToString("F2") +
            " audio bass/mid/treble/avg " + scene.audio.bassVol.ToString("F2") + "/" + scene.audio.midVol.ToString("F2") +
            "/" + scene.audio.trebleVol.ToString("F2") + "/" + scene.audio.avgVol.ToString("F2") +
            " | controllers L " + scene.cubes.leftCtrl.value + " R " + scene.cubes.rightCtrl.value +
            " | pulses L " + ViveInput.LastVibrationLeft + " R " + ViveInput.LastVibrationRight +
            " | lights" + lights +
            " | probe " + scene.probe.transform.position + " center " + scene.reflectionProbe.center +
            " | pipe " + scene.pipe.transform.position);
    }
}
