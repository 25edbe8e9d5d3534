/*
 * Animates a UI element in from transparent and offset to its laid-out position, scale and full
 * opacity. Awake records the resting position and scale as the end state, and each enable restarts
 * a coroutine that waits the delay, then drives position, width and alpha from one eased progress
 * value.
 */
using UnityEngine;

public class FadeInImageOnLoad : MonoBehaviour
{
    [SerializeField]
    private float duration = 0.8f;

    [SerializeField]
    private float delay;

    [SerializeField]
    private float startOffsetX;

    [SerializeField]
    private float startOffsetY;

    [SerializeField]
    private float startWidthScale = 1f;

    [SerializeField]
    private AnimationCurve easing;

    private RectTransform rectTransformComponent;
    private CanvasGroup canvasGroupComponent;
    private Vector2 targetAnchoredPosition;
    private Vector3 targetLocalScale;

    private void Awake()
    {
        rectTransformComponent = GetComponent<RectTransform>();
        canvasGroupComponent = GetComponent<CanvasGroup>();

        // Without a RectTransform the component disables itself and skips the rest of setup.
        if (rectTransformComponent == null)
        {
            enabled = false;
            return;
        }

        if (canvasGroupComponent == null)
        {
            canvasGroupComponent = gameObject.AddComponent<CanvasGroup>();
        }

        targetAnchoredPosition = rectTransformComponent.anchoredPosition;
        targetLocalScale = rectTransformComponent.localScale;

        if (easing == null || easing.length == 0)
        {
            easing = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        }
        SetTransformState(0f);
        SetAlpha(0f);
    }

    private void OnEnable()
    {
        // Stops any earlier run so that re-enabling restarts the fade from the beginning.
        StopAllCoroutines();
        StartCoroutine(FadeInCoroutine());
    }

    private System.Collections.IEnumerator FadeInCoroutine()
    {
        SetTransformState(0f);
        SetAlpha(0f);

        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        float elapsed = 0f;
        // Floors the duration at 0.01 so that a zero or negative duration cannot divide by zero
        // below.
        float fadeDuration = Mathf.Max(0.01f, duration);

        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;

            // Clamped so the last frame's overshoot maps to 1; for example, 0.85 elapsed over 0.8
            // gives t = 1.
            float t = Mathf.Clamp01(elapsed / fadeDuration);
            float easedT = easing.Evaluate(t);

            SetTransformState(easedT);
            SetAlpha(easedT);

            yield return null;
        }

        SetTransformState(1f);
        SetAlpha(1f);
    }

    private void SetTransformState(float progress)
    {
        if (rectTransformComponent == null)
        {
            return;
        }

        Vector2 offsetPosition = targetAnchoredPosition;
        // The offset shrinks linearly as progress rises, from the full start offset at 0 to none
        // at 1.
        offsetPosition.x = targetAnchoredPosition.x + ((1f - progress) * startOffsetX);
        offsetPosition.y = targetAnchoredPosition.y + ((1f - progress) * startOffsetY);
        rectTransformComponent.anchoredPosition = offsetPosition;

        Vector3 scaledSize = targetLocalScale;
        // Only x is scaled; for example, startWidthScale 0.5 at progress 0.5 gives 0.75 of the
        // resting width.
        scaledSize.x = targetLocalScale.x * Mathf.Lerp(startWidthScale, 1f, progress);
        
        rectTransformComponent.localScale = scaledSize;
    }

    private void SetAlpha(float alpha)
    {
        canvasGroupComponent.alpha = alpha;
    }
}
