/*
 * Returns the Transform of the first active PlayerSpawn marker for the given player, or null when
 * none matches. The search order is unsorted.
 */
using UnityEngine;

public class PlayerSpawn: MonoBehaviour
{
    [SerializeField]
    private PlayerNumber playerSpawn;

    public static Transform LocateSpawn(PlayerNumber playerFor)
    {
        PlayerSpawn[] spawns = Object.FindObjectsByType<PlayerSpawn>(FindObjectsSortMode.None);
        foreach(PlayerSpawn spawn in spawns)
        {
            if(spawn.playerSpawn == playerFor)
            {
                return spawn.transform;
            }
        }
        return null;
    }
}
