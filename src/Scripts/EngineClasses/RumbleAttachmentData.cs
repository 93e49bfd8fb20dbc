/*
 * Holds one rumble setting as a component, with a plain RawData class carrying the same fields.
 * AssignNewSettings copies a RawData into the component and reports whether anything changed.
 */
using UnityEngine;
using NaughtyAttributes;

public class RumbleAttachmentData : MonoBehaviour 
{
#region RAW
    /// <summary>
    /// These defaults (0.25 s, intensity 1, low 1 at 50, high 0.5 at 100) apply only to a new
    /// RawData; the component's own fields have no such initializers.
    /// </summary>
    public class RawData
    {
        public RumbleAttachmentTarget target;
        public float duration = 0.25f;
        public float intensity = 1;
        public bool switchOverride = false;
        public TextAsset BNVIB;
        public float amplitudeLow = 1;
        public float frequencyLow = 50;
        public float amplitudeHigh = 0.5f;
        public float frequencyHigh = 100;
    }
#endregion
    public RumbleAttachmentTarget target;
    public float duration;
    public float intensity;
    public bool switchOverride = false;
    public TextAsset BNVIB;
    public float amplitudeLow;
    public float frequencyLow;
    public float amplitudeHigh;
    public float frequencyHigh;

    public bool AssignNewSettings(RawData data)
    {
        // Each field is compared before being overwritten and any difference sets isDirty, so
        // copying identical data returns false; floats use exact equality.
        bool isDirty = false;

        isDirty |= target != data.target;
        target = data.target;
        isDirty |= duration != data.duration;
        duration = data.duration;
        isDirty |= intensity != data.intensity;
        intensity = data.intensity;
        isDirty |= switchOverride != data.switchOverride;
        switchOverride = data.switchOverride;
        isDirty |= BNVIB != data.BNVIB;
        BNVIB = data.BNVIB;
        isDirty |= amplitudeLow != data.amplitudeLow;
        amplitudeLow = data.amplitudeLow;
        isDirty |= frequencyLow != data.frequencyLow;
        frequencyLow = data.frequencyLow;
        isDirty |= amplitudeHigh != data.amplitudeHigh;
        amplitudeHigh = data.amplitudeHigh;
        isDirty |= frequencyHigh != data.frequencyHigh;
        frequencyHigh = data.frequencyHigh;

        return isDirty;
    }
}
