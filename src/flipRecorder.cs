using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Records the replay: each frame the position and rotation of every part it records, and the
/// sounds and effects with the number of the frame they came in.
/// </summary>
public class flipRecorder : MonoBehaviour
{
    public static flipRecorder instance;
    [HideInInspector]
    public bool resizeFrames = true;
    public Transform[] transformPart;
    public List<(Vector3 position, Quaternion rotation)[]> frames = new List<(Vector3, Quaternion)[]>();
    public List<(int frame, int clip, float volume, int source)> audioEffects = new List<(int, int, float, int)>();
    public List<(int frame, Vector3 point)> smokeEffects = new List<(int, Vector3)>();

    void Awake()
    {
        instance = this;
    }

    void LateUpdate()
    {
        var frame = new (Vector3, Quaternion)[transformPart.Length];
        for (int i = 0; i < transformPart.Length; i++)
        {
            frame[i] = (transformPart[i].position, transformPart[i].rotation);
        }
        frames.Add(frame);
    }

    public void recordAudioEffect(int clip, float volume, int source = 0)
    {
        audioEffects.Add((frames.Count, clip, volume, source));
    }

    public void recordSmokeEffect(Vector3 point)
    {
        smokeEffects.Add((frames.Count, point));
    }

    /// <summary>
    /// Records these parts from the next frame on.
    /// </summary>
    public void swapTransformPart(Transform[] parts)
    {
        transformPart = parts;
    }
}
