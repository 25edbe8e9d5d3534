/*
 * Shows a disconnection panel with a reason message, and offers a static lookup that finds a
 * DisconnectedUI in the scene or returns null.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class DisconnectedUI : MonoBehaviour
{
    [SerializeField]
    private TMP_Text reasonLabel;
    [SerializeField]
    private Canvas disconnectedCanvas;
    public void SetKickReason(string reason)
    {
        // Activates the canvas before setting the text.
        disconnectedCanvas.gameObject.SetActive(true);
        reasonLabel.text = reason;
    }
    public static DisconnectedUI GetInstance()
    {
        DisconnectedUI ui = FindFirstObjectByType(typeof(DisconnectedUI)) as DisconnectedUI;
        if (ui)
        {
            return ui;
        }
        return null;
    }

}
