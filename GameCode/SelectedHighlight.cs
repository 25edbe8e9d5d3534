/*
 * Highlights a selected object by swapping the shared material of every SpriteRenderer under a
 * target to one glow material, loaded once from Resources. While selected, it pulses that
 * material's emission. On deselection it restores each renderer's original material, and it
 * switches the camera glow on and off with it. Init must run first to capture the renderers and
 * their originals, and the owner must call Update each frame for the pulse to advance.
 */
using System;
using Core;
using UnityEngine;

namespace GameCode
{
    [Serializable]
    public class SelectedHighlight
    {
        /// <summary>
        /// Static, so every instance and every highlighted renderer share one material, and the
        /// emission set by one pulse shows on all of them.
        /// </summary>
        static Material _glow;
        static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");

        Material Glow
        {
            get
            {
                if (_glow == null)
                {
                    _glow = Resources.Load<Material>("Sprite-Glow");
                }

                return _glow;
            }
        }

        /// <summary>
        /// Pairs each renderer with the material captured at Init, which is used to restore it.
        /// </summary>
        private RendererInfo[] _renderers;

        public bool Selected
        {
            set
            {
                // Setting either value reruns the transition, so setting true twice restarts the
                // pulse and reassigns the glow material.
                _selected = value;
                if (value)
                {
                    OnSelected();
                }
                else
                {
                    OnUnSelected();
                }
            }
        }

        private bool _selected;

        [SerializeField] Color highlightColor = Color.white;
        [SerializeField] float intensity = 0.15f;
        [SerializeField] float colorSpeed = 4.3f;

        float _colorTimer = 0;
        Color _currentColor = Color.white;
        GameObject _target;

        public void Init(GameObject target)
        {
            if (target == null)
            {
                Dbg.ErrorT(this, "TargetError");
                return;
            }

            _target = target;

            Init(target.GetComponentsInChildren<SpriteRenderer>());
        }

        bool RenderersReady(bool log = true)
        {
            // Unity's bool conversion treats a destroyed target as missing.
            if (!_target)
            {
                return false;
            }

            if (_renderers == null)
            {
                if (log)
                {
                    Dbg.ErrorT(this, $"NoRenderer:{_target}");
                }

                return false;
            }

            return true;
        }

        void Init(SpriteRenderer[] renderers)
        {
            _renderers = new RendererInfo[renderers.Length];
            for (var i = 0; i < _renderers.Length; i++)
            {
                var info = new RendererInfo();
                info.renderer = renderers[i];
                info.origin = info.renderer.sharedMaterial;
                _renderers[i] = info;
            }

            // Called only for its error log; the result is not needed here.
            RenderersReady();
        }

        public void Clear()
        {
            _renderers = null;
        }

        void OnSelectedUpdate()
        {
            // If the target or the renderers are gone, selection is turned off, which runs
            // OnUnSelected. That call also returns early, because the same check fails.
            if (!RenderersReady(false))
            {
                Selected = false;
                return;
            }

            _colorTimer += Time.deltaTime;
            // The sine is mapped from -1..1 to 0..1, so the emission swings between clear and
            // highlightColor times intensity. With white and 0.15 it peaks at 0.15 per channel,
            // and with colorSpeed 4.3 one cycle takes about 1.46 seconds.
            _currentColor = Color.Lerp(Color.clear, highlightColor * intensity,
                (Mathf.Sin(colorSpeed * _colorTimer) + 1) / 2);

            foreach (var info in _renderers)
            {
                if (info.renderer)
                {
                    // Writes to the shared glow material, so all renderers get the same color.
                    info.renderer.sharedMaterial.SetVector(EmissionColor, _currentColor);
                }
                else
                {
                    Dbg.ErrorT(this, "UpdateError");
                }
            }
        }

        void OnSelected()
        {
            // Resetting the timer starts each selection at the middle of the pulse, since sin(0)
            // maps to 0.5.
            ClearState();
            if (!RenderersReady(false))
            {
                return;
            }

            foreach (var info in _renderers)
            {
                if (info.renderer)
                {
                    info.renderer.sharedMaterial = Glow;
                }
                else
                {
                    Dbg.ErrorT(this, "OnSelectedError");
                }
            }

            Singleton<CameraController>.instance.SetGlowActive(true);
        }

        void OnUnSelected()
        {
            ClearState();
            if (!RenderersReady(false))
            {
                return;
            }

            foreach (var info in _renderers)
            {
                if (info.renderer)
                {
                    info.renderer.sharedMaterial = info.origin;
                }
                else
                {
                    Dbg.ErrorT(this, "OnUnSelected");
                }
            }

            Singleton<CameraController>.instance.SetGlowActive(false);
        }

        void ClearState()
        {
            _currentColor = Color.white;
            _colorTimer = 0;
        }

        public void Update()
        {
            if (_selected)
            {
                OnSelectedUpdate();
            }
        }

        class RendererInfo
        {
            public SpriteRenderer renderer;

            public Material origin;
        }
    }
}
