using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using System;

/// <summary>
/// Stores a keyboard key and the event that should run when that key is pressed.
/// </summary>
[Serializable]
public class TestTrigger
{
    public Key TriggerKey;
    public UnityEvent TriggerEvent;
}

/// <summary>
/// Debug helper that runs configured UnityEvents from key presses and logs values passed by scene
/// events.
/// </summary>
public class MethodTesting: MonoBehaviour
{
    [SerializeField]
    private TestTrigger[] triggers;

    void Update()
    {
        // Trigger the matching UnityEvent when a configured key is pressed.
        for(int i = 0; i < triggers.Length; i++)
        {
            // Keyboard.current is used without a null check, so this throws when no keyboard is
            // present.
            if(Keyboard.current[triggers[i].TriggerKey].wasPressedThisFrame)
            {
                triggers[i].TriggerEvent.Invoke();
            }
        }
    }

    public void DisplayIntMethod(int arg)
    {
        // Simple debug output used for testing number-based scene events.
        Debug.Log(arg);
    }

    public void DisplayStringMethod(string arg)
    {
        // Simple debug output used for testing string-based scene events.
        Debug.Log(arg);
    }

    // Loads a scene by name when a UI button or test trigger invokes it.
    public void ChangeScene(string sceneName)
    {
        SceneManager.LoadScene(sceneName);
    }
}
