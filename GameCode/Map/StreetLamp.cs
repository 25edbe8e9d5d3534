/*
 * Street lamp that spawns its light effect under a pivot, shows it only at night, and registers
 * with NightSystem so the light state can be refreshed.
 */
using Core;
using UnityEngine;

namespace GameCode.Map
{
    public class StreetLamp : MonoBehaviour, ILighter
    {
        [SerializeField]
        private AsyncGameObject lampLight;
        
        [SerializeField]
        private Transform lightPivot;
        
        /// <summary>
        /// Does nothing while the light instance does not exist.
        /// </summary>
        public void LightChanging()
        {
            lampLight.InvokeOnExist(fx =>
            {
                fx.SetActive(NightSystem.instance.AtNight);
            });
        }
        
        private void Start()
        {
            lampLight.Instantiate(lightPivot);
            
            LightChanging();
            NightSystem.instance.RegisterLight(this);
        }
        
        private void OnDestroy()
        {
            if (!Game.IsQuitting)
            {
                NightSystem.instance.UnRegisterLight(this);
            }

            lampLight.Destroy();
        }
    }
}
