/*
 * Shows a pop-up bubble: an icon sprite taken from the UI atlas, animated by the Animator in its
 * children. Each Show overload activates the object, sets the animator speed and a lifetime, then
 * starts the GameObjectActiveController bound to this object in Awake. Awake must run before any
 * Show, because both fields are only set there.
 */
using Core;
using UnityEngine;
using UnityEngine.Serialization;

namespace GameCode.UI
{
    public class AngryBubble : MonoBehaviour, IPoolGameObject, IPoolReset
    {
        private Animator _animator;
        private GameObjectActiveController _lifeTime;
        public SpriteRenderer icon;

        void Awake()
        {
            _animator = GetComponentInChildren<Animator>();
            _lifeTime = new GameObjectActiveController()
            {
                GameObject = gameObject,
            };
        }

        public void Stop()
        {
            Utility.SetActiveIf(gameObject, false);
        }


        /// <summary>
        /// Reads the length of the first clip playing on layer 0, so that layer needs at least one
        /// clip. With a time, the clip is scaled to play once in that time unless clip is true; the
        /// lifetime is time × times. For example, a 0.5 s clip with time 2 gives speed 0.25, and
        /// times 3 gives a 6 s lifetime.
        /// </summary>
        private void Show(float times = 0, float? time = default, bool clip = false)
        {
            gameObject.SetActive(true);
            float length = _animator.GetCurrentAnimatorClipInfo(0)[0].clip.length;
            if (time.HasValue)
            {
                if (!clip)
                {
                    _animator.speed = length / (time.Value);
                }
                _lifeTime.lifeTime = time.Value * times;
            }
            else
            {
                _lifeTime.lifeTime = length * times;
            }
            _lifeTime.Start();
        }
        

        /// <summary>
        /// times is an int here and goes into the float overload, so the bubble lasts a whole
        /// number of clip lengths or time periods.
        /// </summary>
        public void Show(string path, int times = 0, float? time = default, bool clip = false)
        {
            Tools.SetSprite(icon, $"UIAtlas[{path}]");
            Show(times, time, clip);
        }
        
        
        /// <summary>
        /// start is a normalized clip position from 0 to 1, so the remaining lifetime is the
        /// unplayed part of the clip divided by speed. For a 1 s clip, start 0.25 and speed 2 give
        /// 0.375 s.
        /// </summary>
        public void Show(string path, float start, float speed = 1f)
        {
            gameObject.SetActive(true);
            Tools.SetSprite(icon, $"UIAtlas[{path}]");
            // The length is read before Play switches state, so it belongs to whatever clip layer
            // 0 is playing at that moment.
            float length = _animator.GetCurrentAnimatorClipInfo(0)[0].clip.length;
            _animator.speed = speed;
            _animator.Play("xiaoqipaobiaoqing", 0, start);
            _lifeTime.lifeTime = (length - start * length) / speed;
            _lifeTime.Start();
        }
        
        public void PoolReset(bool init, int index)
        {
        }

        GameObject IPoolGameObject.gameObject => gameObject;
    }
}
