using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Opens a prebuilt in-scene pause menu and restores gameplay cleanly when resuming or returning to the start menu.
/// </summary>
public class PauseMenuController : MonoBehaviour
{
    private const string MainSceneName = "main";
    private const string PauseMenuName = "PauseMenu";

    /// <summary>
    /// Static so gameplay code such as PlayerController can check pause state without a reference
    /// to this component.
    /// </summary>
    public static bool IsOpen { get; private set; }

    private GameObject pauseMenuObject;
    private Button resumeButton;
    private Button quitButton;
    private bool cachedCursorVisible;
    private CursorLockMode cachedCursorLockMode;

    private void Awake()
    {
        // Only the main gameplay scene uses this pause menu flow.
        if (SceneManager.GetActiveScene().name != MainSceneName)
        {
            // Disabling the component stops Update, so escape does nothing outside the main scene.
            enabled = false;
            return;
        }

        // Find the prebuilt pause menu panel by name, including inactive objects.
        pauseMenuObject = FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None)
            .FirstOrDefault(transform => transform.name == PauseMenuName)
            ?.gameObject;

        if (pauseMenuObject == null)
        {
            Debug.LogWarning("PauseMenuController could not find a PauseMenu object in the main scene.");
            enabled = false;
            return;
        }

        BindExistingButtons();
        IsOpen = false;
        // The panel starts hidden, and the flag matches that, so the first toggle opens it.
        pauseMenuObject.SetActive(false);
    }

    private void Update()
    {
        // Toggle the prebuilt pause menu with escape.
        if (Keyboard.current == null || !Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            return;
        }

        TogglePauseMenu();
    }

    /// <summary>
    /// Without this, a disabled or destroyed controller would leave IsOpen true, freezing players,
    /// and leave the menu cursor unlocked.
    /// </summary>
    private void OnDisable()
    {
        // Restore the gameplay cursor if this component goes away while the menu is open.
        if (!IsOpen)
        {
            return;
        }

        Cursor.visible = cachedCursorVisible;
        Cursor.lockState = cachedCursorLockMode;
        IsOpen = false;
    }

    /// <summary>
    /// Public method used to show or hide the pause menu panel through Inspector or UI hooks.
    /// </summary>
    public void TogglePauseMenu()
    {
        // Ignore toggle requests if the panel was not found during setup.
        if (pauseMenuObject == null)
        {
            return;
        }

        // Swap between the paused and resumed states using the current flag.
        SetPauseMenuOpen(!IsOpen);
    }

    /// <summary>
    /// Public resume method for the prebuilt Resume button's OnClick event.
    /// </summary>
    public void ResumeGame()
    {
        SetPauseMenuOpen(false);
    }

    /// <summary>
    /// Public quit method for the prebuilt Quit button if it is not already bound through Inspector OnClick.
    /// </summary>
    public void QuitToStart()
    {
        SetPauseMenuOpen(false);
        GameState.GetPersistentGameState()?.ReturnToStart();
    }

    private void SetPauseMenuOpen(bool open)
    {
        // Ignore updates if the panel is missing or already in the requested state.
        if (pauseMenuObject == null || IsOpen == open)
        {
            return;
        }

        // Update state, then activate or deactivate the existing pause menu object.
        IsOpen = open;
        pauseMenuObject.SetActive(open);

        if (open)
        {
            // Keep the pause panel visually on top of the gameplay UI.
            pauseMenuObject.transform.SetAsLastSibling();

            // Cache cursor visibility so we can restore gameplay behavior exactly on resume.
            cachedCursorVisible = Cursor.visible;
            cachedCursorLockMode = Cursor.lockState;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;

            if (resumeButton != null)
            {
                // Preselecting Resume lets keyboard or gamepad navigation start on that button.
                EventSystem.current?.SetSelectedGameObject(resumeButton.gameObject);
            }
        }
        else
        {
            // Restore the cursor state that gameplay was using before the pause menu opened.
            Cursor.visible = cachedCursorVisible;
            Cursor.lockState = cachedCursorLockMode;

            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
            {
                // Clearing the selection stops a later submit key from clicking a hidden button.
                EventSystem.current.SetSelectedGameObject(null);
            }
        }
    }

    /// <summary>
    /// Buttons are matched by label text, not by name or reference, so renaming a label breaks the
    /// binding.
    /// </summary>
    private void BindExistingButtons()
    {
        // Scan the prebuilt menu for buttons by label so the panel works even if naming varies slightly.
        Button[] buttons = pauseMenuObject.GetComponentsInChildren<Button>(true);

        foreach (Button button in buttons)
        {
            TMP_Text label = button.GetComponentInChildren<TMP_Text>(true);

            if (label == null)
            {
                continue;
            }

            // Normalize button text so label matching is case-insensitive and ignores whitespace issues.
            string normalizedLabel = label.text.Trim().ToLowerInvariant();

            if (normalizedLabel == "resume")
            {
                resumeButton = button;

                // Remove first so the script-side Resume listener is never added twice.
                button.onClick.RemoveListener(ResumeGame);
                button.onClick.AddListener(ResumeGame);
            }
            else if (normalizedLabel == "quit" || normalizedLabel == "return to start")
            {
                quitButton = button;

                // Remove first so the script-side quit listener is never added twice.
                button.onClick.RemoveListener(PrepareQuitToStart);
                button.onClick.AddListener(PrepareQuitToStart);
            }
        }
    }

    private void PrepareQuitToStart()
    {
        // Closes the menu first, which restores the cursor before any scene change.
        SetPauseMenuOpen(false);

        // Only invoke the fallback menu change when the prebuilt button has no scene-assigned onClick event.
        if (quitButton == null || !HasPersistentClickHandler(quitButton))
        {
            QuitToStart();
        }
    }

    private static bool HasPersistentClickHandler(Button button)
    {
        // Check whether the prebuilt button already references a method in the scene asset.
        for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
        {
            // Slots that exist but have no method chosen do not count as a handler.
            if (!string.IsNullOrWhiteSpace(button.onClick.GetPersistentMethodName(i)))
            {
                return true;
            }
        }

        return false;
    }
}
