using UnityEngine;

public class ReflectionProbeFollow : MonoBehaviour
{

    private ReflectionProbe probe;

    // Use this for initialization
    void Start () {
        probe = GetComponent<ReflectionProbe>();
    }
	
	// Update is called once per frame
	void Update () {
        // Keeps the probe centred on the headset while its capture box stays anchored at world
        // height 2.5.
        probe.transform.position = ViveInput.HMD.Position;
        // The center is relative to the probe, so subtracting the head position holds the box
        // still in world space.
        probe.center = new Vector3(0, 2.5f, 0) - ViveInput.HMD.Position;
    }
}
