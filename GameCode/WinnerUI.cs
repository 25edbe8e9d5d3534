/*
 * Shows the match result screen. Start asks GameState whether the local player won, plays the win
 * or lose sound, and swaps the banner, fencer and background sprites to the matching set. It then
 * finds the return button by its label and routes clicks to GameState.ReturnToStart, loading the
 * menu scene directly when no GameState exists.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Security.Cryptography;
using Unity.Netcode;
using System;
using UnityEngine.SceneManagement;

public class WinnerUI: MonoBehaviour
{
    [SerializeField]
    private Image winStatusImage;

    [SerializeField]
    private Sprite winningBannerSprite;

    [SerializeField]
    private Sprite losingBannerSprite;

    [SerializeField]
    private Image fencerImage;

    [SerializeField]
    private Sprite celebratingFencerSprite;

    [SerializeField]
    private Sprite defeatedFencerSprite;

    [SerializeField]
    private Image backgroundImage;

    [SerializeField]
    private Sprite winningBackgroundSprite;

    [SerializeField]
    private Sprite losingBackgroundSprite;

    void Start()
    {

        GameState state = GameState.GetPersistentGameState();
        // A missing GameState counts as a loss.
        bool won = state != null && state.GetWon();

        // Without an assigned banner Image, the Image on this object is used.
        Image bannerImage = winStatusImage != null ? winStatusImage : GetComponent<Image>();

        if (won == true)
        {
            AudioManager.Instance?.PlayWin();
            ApplyImageSwap(bannerImage, winningBannerSprite);
            ApplyImageSwap(fencerImage, celebratingFencerSprite);
            ApplyImageSwap(backgroundImage, winningBackgroundSprite);
        }
        else
        {
            AudioManager.Instance?.PlayLose();
            ApplyImageSwap(bannerImage, losingBannerSprite);
            ApplyImageSwap(fencerImage, defeatedFencerSprite);
            ApplyImageSwap(backgroundImage, losingBackgroundSprite);
        }

        WireReturnButton();
    }

    private static void ApplyImageSwap(Image imageComponent, Sprite sprite)
    {
        // A missing image or sprite leaves that element unchanged, so unassigned fields are
        // skipped without error.
        if (imageComponent != null && sprite != null)
        {
            imageComponent.sprite = sprite;
        }
    }

    // Finds the prebuilt "return to main menu" button in the scene by its label rather than a scene reference.
    private void WireReturnButton()
    {
        // Inactive buttons are included, and only the first matching label in unsorted order is
        // wired.
        foreach (Button button in FindObjectsByType<Button>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            TMP_Text label = button.GetComponentInChildren<TMP_Text>(true);
            if (label == null)
            {
                continue;
            }

            // The label may carry surrounding whitespace, so compare the trimmed label.
            if (!string.Equals(label.text.Trim(), "return to main menu", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // Removing first keeps a single listener if this runs again for the same button.
            button.onClick.RemoveListener(ReturnToMainMenu);
            button.onClick.AddListener(ReturnToMainMenu);
            return;
        }
    }

    // Return to the start menu.
    private void ReturnToMainMenu()
    {
        GameState state = GameState.GetPersistentGameState();
        if (state != null)
        {
            state.ReturnToStart();
            // Returning here stops the direct scene load from also running.
            return;
        }

        // Fallback if the GameState singleton never showed up in the scene.
        SceneManager.LoadScene("Main_Menu");
    }
}
