/*
 * Keeps one object per id across scene loads. In Awake, an object that finds another Singleton
 * with the same id destroys itself, and otherwise it is marked DontDestroyOnLoad.
 */
using UnityEngine;

public class Singleton : MonoBehaviour
{
    public string id;
    private void Awake()
    {
        Singleton[] singletons = FindObjectsByType<Singleton>(FindObjectsSortMode.None);

        bool duplicate = false;
        for (int i = 0; i < singletons.Length; i++)
        {
            if (singletons[i] != this && singletons[i].id == id)
            {
                duplicate = true;
                Destroy(gameObject);
            }
        }
        if (duplicate == false)
        {
            DontDestroyOnLoad(gameObject);
        }
    }
}
