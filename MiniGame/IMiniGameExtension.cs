/*
 * Declares hooks for destroy, close and intro clicks, a float output, and external earnings.
 */
using Core;
using DG.Tweening;
using UnityEngine;

namespace MiniGame
{
    public interface IMiniGameExtension
    {
        void OnCallDestroy();
        void OnOutput(float value);
        void OnClickClose();
        float GetExternalEarn();
        void OnClickIntro();
    }
}
