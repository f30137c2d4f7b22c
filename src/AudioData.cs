using UnityEngine;

public class AudioData : MonoBehaviour
{
    public float bassVol;
    public float midVol;
    public float trebleVol;
    public float avgVol;

    // Bins spread evenly from 0 Hz to half of the 48000 Hz output rate.
    float[] spectrum = new float[512];

    // Update is called once per frame
    void Update()
    {
        AudioListener.GetSpectrumData(spectrum, 0, FFTWindow.Hanning);

        float binWidth = 24000f / spectrum.Length;
        bassVol = 0;
        midVol = 0;
        trebleVol = 0;
        for (int i = 0; i < spectrum.Length; i++)
        {
            if (i * binWidth < 250)
                bassVol += spectrum[i];
            else if (i * binWidth < 4000)
                midVol += spectrum[i];
            else
                trebleVol += spectrum[i];
        }

        // Kept within 0..1: avgVol is a Lerp weight for particle size, and bassVol scales the pull.
        bassVol = Mathf.Clamp(bassVol, 0, 1);
        midVol = Mathf.Clamp(midVol, 0, 1);
        trebleVol = Mathf.Clamp(trebleVol, 0, 1);
        avgVol = (bassVol + midVol + trebleVol) / 3f;
    }
}
