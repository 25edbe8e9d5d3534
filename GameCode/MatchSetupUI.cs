/*
 * Edits and launches a match from the setup screen, keeping GameState's MyHostConfig in sync with
 * two sliders and a pair of mutually exclusive singleplayer and multiplayer toggles. Each control
 * change updates its display and saves a fresh HostConfig, while Start loads the saved config with
 * saving suspended. StartMatch passes the rounded slider values to GameState, and JoinMatch
 * proceeds only when the typed server address passes the IPv4 check.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Unity.Netcode.Transports.UTP;
using System.Linq;

public class MatchSetupUI: MonoBehaviour
{
    [SerializeField]
    private Slider targetScoreSlider;

    [SerializeField]
    private TMP_Text targetScoreDisplay;

    [SerializeField]
    private Slider timeSlider;

    [SerializeField]
    private TMP_Text timeDisplay;

    [SerializeField]
    private Toggle singleplayerToggle;

    [SerializeField]
    private Toggle multiplayerToggle;

    [SerializeField]
    private TMP_InputField serverIpInput;


    private bool disableConfigSaving;

    void Start()
    {
        targetScoreSlider.onValueChanged.AddListener(a => targetScoreChanged());
        timeSlider.onValueChanged.AddListener(a => timeChanged());
        singleplayerToggle.onValueChanged.AddListener(a => singleplayerChanged());
        multiplayerToggle.onValueChanged.AddListener(a => multiplayerChanged());
        serverIpInput.onEndEdit.AddListener(validateServerIp);

        // Assigning the controls below fires their listeners. Without this flag, the first
        // assignment would save a config built from sliders that still hold their scene values,
        // overwriting the stored score and time before they are loaded.
        disableConfigSaving = true;
        // The singleplayer toggle is not loaded directly. It follows through multiplayerChanged
        // when this assignment changes the value.
        multiplayerToggle.isOn = GameState.GetPersistentGameState().MyHostConfig.multiplayer;
        targetScoreSlider.value = GameState.GetPersistentGameState().MyHostConfig.targetScore;
        timeSlider.value = GameState.GetPersistentGameState().MyHostConfig.time;
        disableConfigSaving = false;
    }

    public void StartMatch()
    {
        GameState.GetPersistentGameState().StartGame(Mathf.RoundToInt(targetScoreSlider.value), Mathf.RoundToInt(timeSlider.value), multiplayerToggle.isOn, false);
    }

    public void JoinMatch()
    {
        if (!isValidIPv4(serverIpInput.text))
        {
            return;
        }
        GameState.GetPersistentGameState().JoinGame(serverIpInput.text);
    }

    private void saveConfig()
    {
        if (disableConfigSaving)
        {
            return;
        }
        // A whole new HostConfig is assigned each time, built from all three controls.
        GameState.GetPersistentGameState().MyHostConfig = new HostConfig
        {
            targetScore = Mathf.RoundToInt(targetScoreSlider.value),
            time = Mathf.RoundToInt(timeSlider.value),
            multiplayer = multiplayerToggle.isOn,
        };
    }

    private void targetScoreChanged()
    {
        targetScoreDisplay.text = ((int)targetScoreSlider.value).ToString();
        saveConfig();
    }
    
    private void timeChanged()
    {
        int seconds = (int)timeSlider.value;
        // Shows minutes and zero-padded seconds, so 125 becomes "2:05".
        timeDisplay.text = $"{seconds / 60}:{seconds % 60:00}";
        saveConfig();
    }

    private void singleplayerChanged()
    {
        // Each toggle sets the other to its opposite. The second listener then finds its target
        // already matching, so the chain stops after one round.
        multiplayerToggle.isOn = !singleplayerToggle.isOn;
        saveConfig();
    }

    private void multiplayerChanged()
    {
        singleplayerToggle.isOn = !multiplayerToggle.isOn;
        saveConfig();
    }

    private void validateServerIp(string text)
    {
        ColorBlock colorBlock = serverIpInput.colors;
        if(isValidIPv4(text))
        {
            // White marks a valid address and red an invalid one, and only the normal-state color
            // changes.
            colorBlock.normalColor = new Color(1,1,1);
        }else{
            colorBlock.normalColor = new Color(1,0,0);
        }
        serverIpInput.colors = colorBlock;
    }

    private bool isValidIPv4(string ipAddress)
    {
        // Exactly four dot-separated parts are required, so "10.0.0" and "10.0.0.1.2" both fail.
        string[] octets = ipAddress.Split('.');
        if (octets.Length != 4)
        {
            return false;
        }

        for (int i = 0; i < 4; i++)
        {
            if (string.IsNullOrEmpty(octets[i]) || !octets[i].All(char.IsDigit))
            {
                return false;
            }

            if (octets[i].Length > 1 && octets[i][0] == '0')
            {
                return false;
            }

            int value = int.Parse(octets[i]);
            // Rejects parts above 255, such as "256".
            if (value < 0 || value > 255)
            {
                return false;
            }
        }

        return true;  
    }
}
