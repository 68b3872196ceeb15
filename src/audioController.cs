using UnityEngine;

/// <summary>
/// One of the level's audio players: plays its clips on the AudioSource beside it.
/// </summary>
public class audioController : MonoBehaviour
{
    public AudioClip[] clips;

    public void playClip(int clip, float volume)
    {
        GetComponent<AudioSource>().PlayOneShot(clips[clip], volume);
    }
}
