/*
 * Plays a sound effect and spawns a pooled Cycle-mode effect. The effect is parented under parent
 * with worldPositionStays false, so it keeps its local offsets.
 */
using Core;
using UnityEngine;

namespace GameCode
{
    public static class FxTool
    {
        public static void PlayCoinBlowFx(Transform parent)
        {
            SoundManager.instance.PlaySfx("Sfx_Gold");
            //播放金币爆炸
            var fxActor = PoolManager.instance.SpawnFx("jinbibaozha01", null, PoolOverType.Cycle);
            var actorTransform = fxActor.transform;
            actorTransform.SetParent(parent, false);
        }
    }
}
