/*
 * Plays a toast animation with a message and can queue later messages instead of interrupting. In
 * replace mode, a call cancels any pending wait, empties the queue and shows the message at once.
 * Otherwise, while a toast is still playing, messages are queued, and a single coroutine chain
 * shows them one after another as each clip ends.
 */
using System.Collections.Generic;
using Core;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI
{
    [System.Serializable]
    public class Toast
    {
        public Animator animator;
        public Text message;

        private Queue<string> _queueMessages = new Queue<string>();

        private System.IDisposable _disposable;
        /// <summary>
        /// Realtime of the last Show; zero means nothing has been shown yet, which IsPlaying treats
        /// as not playing.
        /// </summary>
        private float _lastStartTime;

        /// <summary>
        /// Length of the clip currently playing on layer 0 of the animator.
        /// </summary>
        private float Length => animator.GetCurrentAnimatorClipInfo(0)[0].clip.length;

        public void Clear() => _disposable?.Dispose();

        public bool IsPlaying(out float timeLeft)
        {
            timeLeft = 0;
            if (_lastStartTime <= 0) return false;
            var deltaTime = Time.realtimeSinceStartup - _lastStartTime;
            var len = Length;
            timeLeft = len - deltaTime;
            return timeLeft > 0;
        }

        public void Start(string msg, bool replace = true)
        {
            // 如果当前未播放动画，则正常播放即可
            if (replace == false && IsPlaying(out var timeLeft))
            {
                // Only the first queued message starts a wait; later ones are picked up by the
                // chain that WaitForCurrent continues.
                if (_queueMessages.Count <= 0)
                {
                    _disposable?.Dispose();
                    _disposable = Observable.FromCoroutine(() => WaitForCurrent(timeLeft + 0.1f)).Subscribe();
                }

                _queueMessages.Enqueue(msg);
                return;
            }

            if (replace)
            {
                _disposable?.Dispose();
                _disposable = null;
                _queueMessages.Clear();
            }

            Show(msg);
        }

        private void Show(string msg)
        {
            message.text = msg;
            animator.enabled = true;
            animator.Play("toast", 0, 0);
            _lastStartTime = Time.realtimeSinceStartup;
        }

        private System.Collections.IEnumerator WaitForCurrent(float time)
        {
            yield return new WaitForSeconds(time);

            if (_queueMessages.Count > 0)
            {
                Show(_queueMessages.Dequeue());

                if (_queueMessages.Count > 0)
                {
                    // Length is read right after Show has restarted the clip, so the next message
                    // follows when this one ends.
                    _disposable = Observable.FromCoroutine(() => WaitForCurrent(Length)).Subscribe();
                }
            }
        }
    }
}
