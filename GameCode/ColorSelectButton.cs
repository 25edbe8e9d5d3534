/*
 * Previews a fencer color by tinting the scene's cloth images and writing the choice into the
 * persistent GameState. Start makes this the static target instance, caches the two cloth Images
 * under the object named "fencer", and replays the saved color. Selection by Inspector index and
 * selection by hex key both go through ApplyPreviewColor, which stores the preview, pushes it to
 * GameState and tints whichever images were found. CommitCurrentPreviewColor lets other code write
 * the last preview back without holding a reference.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ColorSelectButton : MonoBehaviour
{
    /// <summary>
    /// Holds whichever instance ran Start most recently. OnDestroy clears it only if it still
    /// points at the dying instance, so an older instance cannot unregister a newer one.
    /// </summary>
    private static ColorSelectButton activeInstance;

    // Colors selectable by index, editable in the Inspector.
    [SerializeField]
    private Color[] colors;

    // Valid button hex values and the colors they select.
    private readonly Dictionary<string, Color> hexColorMap;

    // Cache the fencer's two cloth images so previews can be tinted directly.
    private Image clothBodyImage;
    private Image clothMaskImage;

    // Track the preview color so it can be committed later.
    private Color currentPreviewColor;

    private void Start()
    {
        activeInstance = this;
        CachePreviewImages();
        LoadSavedColorPreview();
    }

    private void OnDestroy()
    {
        if (activeInstance == this)
        {
            activeInstance = null;
        }
    }

    public static void CommitCurrentPreviewColor()
    {
        // Does nothing when no instance is registered.
        activeInstance?.SaveCurrentPreviewColor();
    }

    // Called by color buttons that select one of the Inspector colors by index.
    public void SetColorByIndex(int index)
    {
        // Out-of-range indices, including negatives, are ignored and leave the preview unchanged.
        if (index < 0 || index >= colors.Length)
        {
            return;
        }

        ApplyPreviewColor(colors[index]);
    }

    // Called by the prebuilt color buttons. The hex must match one of the known button colors.
    public void SetColorFromHex(string hexValue)
    {
        // The lookup is exact and case-sensitive, so "d01c1a" or "#D01C1A" selects nothing.
        if (!hexColorMap.TryGetValue(hexValue, out Color selectedColor))
        {
            return;
        }

        ApplyPreviewColor(selectedColor);
    }

    private void ApplyPreviewColor(Color color)
    {
        currentPreviewColor = color;

        // The images are still tinted when GameState is missing, because each target is
        // null-checked separately.
        GameState gameState = GameState.GetPersistentGameState();
        if (gameState != null)
        {
            gameState.SetColor(color);
        }

        if (clothBodyImage != null)
        {
            clothBodyImage.color = color;
        }

        if (clothMaskImage != null)
        {
            clothMaskImage.color = color;
        }
    }

    private void LoadSavedColorPreview()
    {
        GameState gameState = GameState.GetPersistentGameState();
        if (gameState == null)
        {
            return;
        }

        // Replaying through ApplyPreviewColor makes the saved color currentPreviewColor too, so a
        // commit with no new pick keeps it.
        ApplyPreviewColor(gameState.GetSelectedColor());
    }

    private void SaveCurrentPreviewColor()
    {
        GameState gameState = GameState.GetPersistentGameState();
        if (gameState == null)
        {
            return;
        }

        gameState.SetColor(currentPreviewColor);
    }

    private void CachePreviewImages()
    {
        // When no "fencer" object exists, both images stay null and previews only update
        // GameState.
        Transform fencerTransform = FindNamedTransform("fencer");
        if (fencerTransform == null)
        {
            return;
        }

        Transform clothBodyTransform = fencerTransform.Find("cloth_body");
        if (clothBodyTransform != null)
        {
            clothBodyImage = clothBodyTransform.GetComponent<Image>();
        }

        Transform clothMaskTransform = fencerTransform.Find("cloth_mask");
        if (clothMaskTransform != null)
        {
            clothMaskImage = clothMaskTransform.GetComponent<Image>();
        }
    }

    private Transform FindNamedTransform(string targetName)
    {
        // Searches every Transform, inactive ones included, in unsorted order, so if several share
        // the name it is not fixed which one is returned.
        foreach (Transform candidate in FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            if (candidate.name == targetName)
            {
                return candidate;
            }
        }

        return null;
    }

    private static Color HexToColor(string hexValue)
    {
        // The "#" is prepended because TryParseHtmlString expects it, so "3B2625" is parsed as
        // "#3B2625". Unparseable input falls back to white.
        if (ColorUtility.TryParseHtmlString("#" + hexValue, out Color color))
        {
            return color;
        }

        return Color.white;
    }

    public ColorSelectButton()
    {
        // These are defaults for the serialized array, and Unity deserialization after
        // construction replaces them with any Inspector values.
        colors = new[]
        {
            HexToColor("FFFFFF"),
            HexToColor("3B2625"),
            HexToColor("D01C1A"),
            HexToColor("EB14EB"),
            HexToColor("EAEA15"),
            HexToColor("14C71E"),
            HexToColor("16AFEA"),
            HexToColor("30BFB6")
        };

        hexColorMap = new Dictionary<string, Color>
        {
            { "D01C1A", HexToColor("D01C1A") },
            { "EAEA15", HexToColor("EAEA15") },
            { "14C71E", HexToColor("14C71E") },
            { "30BFB6", HexToColor("30BFB6") },
            { "EB14EB", HexToColor("EB14EB") },
            { "16AFEA", HexToColor("16AFEA") },
            { "FFFFFF", HexToColor("FFFFFF") },
            { "3B2625", HexToColor("3B2625") },
        };

        // Until Start loads a saved color, a commit writes white.
        currentPreviewColor = Color.white;
    }
}
