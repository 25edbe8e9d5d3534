/*
 * Starts the game music at scene start if an AudioManager instance exists.
 */
using UnityEngine;

public class gameMusicLoader : MonoBehaviour
{
    void Start()
    {

        AudioManager.Instance?.PlayGameMusic();
    }
}
