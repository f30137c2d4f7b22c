// A plain stand-in for the Vive rig as the scripts read it. On the real rig SteamVR fills these
// values from tracking; here the host (example/ or a test) sets them each frame and reads the
// vibration pulses back.
using UnityEngine;

public enum ButtonState
{
    Released,
    PressDown,
    Pressed
}

public class ViveButtons
{
    public ButtonState Grip;
    public ButtonState Menu;
}

public class ViveDevice
{
    public Vector3 Position;
    public Vector3 Velocity;
    public Vector3 Forward = Vector3.forward;
    public Vector3 Up = Vector3.up;
    public float TriggerAxis;
    public ViveButtons Buttons = new ViveButtons();
}

public static class ViveInput
{
    public static ViveDevice Left = new ViveDevice();
    public static ViveDevice Right = new ViveDevice();
    public static ViveDevice HMD = new ViveDevice();

    // The last pulse sent to each controller, in microseconds.
    public static ushort LastVibrationLeft;
    public static ushort LastVibrationRight;

    public static void SendVibrationLeft(ushort microseconds)
    {
        LastVibrationLeft = microseconds;
    }

    public static void SendVibrationRight(ushort microseconds)
    {
        LastVibrationRight = microseconds;
    }
}

/// <summary>
/// The play area as SteamVR reports it; nothing in the scripts reads any of it.
/// </summary>
public class ChaperoneData
{
}
