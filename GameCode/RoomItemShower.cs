/*
 * A room item that shows a pooled water-smoke effect at its position while someone uses it.
 */
using GameCode.Data;
using UnityEngine;
using Core;

namespace GameCode
{
    public class RoomItemShower : RoomItem
    {
        FxActor _waterSmoke;

        public override void OnItemUseActionStart(GameObject user)
        {
            base.OnItemUseActionStart(user);
            // Spawns only when no effect is held, so repeated start calls do not stack effects.
            if (_waterSmoke == null)
            {
                _waterSmoke = ClassSingleton<PoolManager>.instance.SpawnFxs("water_smoke", this.transform.position);
            }
        }

        public override void OnItemUseActionEnd(GameObject user)
        {
            base.OnItemUseActionEnd(user);
            if (_waterSmoke != null)
            {
                _waterSmoke.UnSpawn();
                // Clearing the reference lets the next use spawn a fresh effect.
                _waterSmoke = null;
            }
        }
    }
}
