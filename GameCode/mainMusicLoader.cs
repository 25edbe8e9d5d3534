/*
 * Starts menu music on Start, skipped when no AudioManager instance exists.
 */
using UnityEngine;

public class mainMusicLoader : MonoBehaviour
{
    void Start()
    {
        AudioManager.Instance?.PlayMenuMusic();
    }
}
