using UnityEngine;

public class StaticFPS : MonoBehaviour {

    /// <summary>
    /// Used as a fixed timestep in place of the measured frame time.
    /// </summary>
    public static float frameRate = 90f;

    // Use this for initialization
    void Start () {
    
    }
	
	// Update is called once per frame
	void Update () {
    
    }
}
