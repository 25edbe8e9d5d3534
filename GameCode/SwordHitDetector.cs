using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Raises a hit when this trigger touches a tagged fencer part of another player.
/// </summary>
public class SwordHitDetector: MonoBehaviour
{
    [SerializeField]
    private string targetTag = "Fencer";
    
    [SerializeField]
    private UnityEvent hit = new UnityEvent();
    private PlayerController ownerPlayer;

    private void Awake()
    {
        // Cache the hitbox owner once so trigger handling does not search hierarchy repeatedly.
        ownerPlayer = GetComponentInParent<PlayerController>();
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only tagged fencer parts should count as a scoring hit.
        if (!other.CompareTag(targetTag))
        {
            return;
        }

        PlayerController hitPlayer = other.GetComponentInParent<PlayerController>();

        // Ignore a player's own sword or extension if they accidentally overlap their hurtbox.
        if (ownerPlayer != null && hitPlayer != null && hitPlayer == ownerPlayer)
        {
            return;
        }

        // The game state receives this detector, not the struck player.
        GameState.GetPersistentGameState()?.RegisterHit(this);
        hit.Invoke();
    }
}
