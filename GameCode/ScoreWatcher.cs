/*
 * Shows one player's score in the attached text. If playerWatching is Home it subscribes to home
 * score updates, and any other value subscribes to visitor updates. The text starts at "0" and
 * does not read the current score.
 */
using UnityEngine;
using TMPro;

public class ScoreWatcher: MonoBehaviour
{
    TMP_Text textComponent;

    [SerializeField]
    private PlayerNumber playerWatching;

    void Start()
    {
        textComponent = GetComponent<TMP_Text>();
        if((int)playerWatching == (int)PlayerNumber.Home)
        {
            GameState.GetPersistentGameState().SubscribeHomeScore(UpdateScoreDisplay);
            textComponent.text = "0";
        }else{
            GameState.GetPersistentGameState().SubscribeVisitorScore(UpdateScoreDisplay);
            textComponent.text = "0";
        }
    }

    public void UpdateScoreDisplay(int newScore)
    {
        textComponent.text = newScore.ToString();
    }
}
