using UnityEngine;

/// <summary>
/// Runs the level around the hero: its buttons, its audio players and the result the hero reports.
/// The result screen is not in the project; the result goes to the log.
/// </summary>
public class levelManager : MonoBehaviour
{
    public static levelManager currentLevelManager;
    public bool inJumpHelp;
    /// <summary>
    /// 0 is the hero's voice, 1 the effects.
    /// </summary>
    public audioController[] audioSources;
    public GameObject jumpButton;
    public GameObject[] flipButtons;

    void Awake()
    {
        currentLevelManager = this;
    }

    public void jumpButtonOff()
    {
        jumpButton.SetActive(false);
    }

    public void flipButtonsOff()
    {
        foreach (GameObject flipButton in flipButtons)
        {
            flipButton.SetActive(false);
        }
    }

    public void fallOn()
    {
        Debug.Log("Level failed: the hero fell");
    }

    public void heroLanding(Vector3 stopPoint, Vector3 landingPoint, int flips, float length, float height)
    {
        Debug.Log("Level landed at " + stopPoint + ": " + flips + " flips, length " + length.ToString("F2") + ", height " + height.ToString("F2"));
    }
}
