/*
 * Instantiates the referenced asynchronous prefab under this object when it awakes.
 */
using UnityEngine;

namespace GameCode.Map
{
    public class ScenePrefab : MonoBehaviour
    {
        public AsyncGameObject prefab;
        public void Awake()
        {
            prefab.Instantiate(transform);
        }
    }
}
