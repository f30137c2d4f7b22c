using UnityEngine;

public class Controller : MonoBehaviour
{
    /// <summary>
    /// Strength shown on the controller's visual, set by MakeCubes every frame.
    /// </summary>
    public float value;
}
