/*
 * Displays GameState's remaining time as minutes and seconds, reading it once in Start and then
 * updating through the time-left subscription.
 */
using UnityEngine;
using System;
using TMPro;

public class TimeWatcher: MonoBehaviour
{
    private TMP_Text textComponent;
    
    void Start()
    {
        textComponent = GetComponent<TMP_Text>();
        textComponent.text = formatSeconds(GameState.GetPersistentGameState().GetTimeLeft());
        GameState.GetPersistentGameState().SubscribeTimeLeft(UpdateTimeDisplay);

    }

    public void UpdateTimeDisplay(int newTime)
    {
        textComponent.text = formatSeconds(newTime);
        // Negative time turns the text red.
        if(newTime < 0)
        {
            textComponent.color = new Color(1, 0 , 0); // red
        }
    }

    private static string formatSeconds(int totalSeconds)
    {
        // The sign is handled separately, so -75 shows as "-1:15" and not "-1:-15".
        bool isNegative = totalSeconds < 0;
        int absoluteSeconds = Math.Abs(totalSeconds);
        return $"{(isNegative ? "-" : "")}{absoluteSeconds / 60}:{absoluteSeconds % 60:00}";
    }
}
