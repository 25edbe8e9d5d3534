using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))] // Ensures this component can only be attached to a GameObject with a Button
public class UIButtonSound : MonoBehaviour
{
    public enum SoundType
    {
        Click,
        Main
    }

    [SerializeField] // Allows choosing the sound type in the Unity Inspector
    private SoundType soundType;

    void Start()
    {
        // The listener is added at runtime, so it is not one of the button's persistent handlers.
        GetComponent<Button>().onClick.AddListener(PlaySound); // Subscribes PlaySound method to the button's click event
    }

    private void PlaySound()
    {
        if(soundType == SoundType.Main)
        {
            AudioManager.Instance?.PlayMainBtn();
        }else{
            AudioManager.Instance?.PlayBtnClick();
        }
    }
}
