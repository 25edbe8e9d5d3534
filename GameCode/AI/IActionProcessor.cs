/*
 * Lets action code start a progress display lasting a given time, then stop it.
 */
using UnityEngine;

namespace GameCode.AI
{
    public interface IActionProcessor
    {
        void StartProgress(float time);
        void StopProgress();
    }
}
