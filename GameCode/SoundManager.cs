/*
 * Plays background music and sound effects through two AudioSources created lazily on this
 * GameObject, so music and effects have separate mute and volume settings. Preload starts loading
 * every clip labelled Audio, and OnStart and the synchronous play methods then fetch clips by name
 * from that loaded group. OnStart starts the hotel music, applies the saved toggles and subscribes
 * to setting changes, which later flip the mute flags.
 */
using System;
using Core;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace GameCode
{
    public class SoundManager : GameSystem<SoundManager>
    {
        private AudioSource _bgmSource;
        private AudioSource _sfxSource;
        
        /// <summary>
        /// Created on first access, looping and playing on awake. Unity's null check also recreates
        /// the source if it has been destroyed.
        /// </summary>
        private AudioSource BgmSource
        {
            get
            {
                if (_bgmSource == null)
                {
                    _bgmSource = gameObject.AddComponent<AudioSource>();
                    _bgmSource.loop = true;
                    _bgmSource.playOnAwake = true;
                }
                return _bgmSource;
            }
        }
        
        private AudioSource SfxSource
        {
            get
            {
                if (_sfxSource == null)
                {
                    _sfxSource = gameObject.AddComponent<AudioSource>();
                    _sfxSource.loop = false;
                    _sfxSource.playOnAwake = false;
                }
                return _sfxSource;
            }
        }

        private string bgmName = "Bgm_Hotel";

        public AsyncOperationHandle Preload()
        {
            return AssetManager.instance.PreloadOfLabel<AudioClip>("Audio");
        }

        public void OnStart()
        {
            BgmSource.clip = AssetManager.instance.GetFromTypeGroup<AudioClip>(bgmName);
            BgmSource.Play();

            SetSfxOn(UI.GameSetting.FxOn);
            SetBgmOn(UI.GameSetting.BgmOn);
            
            Telecaster.instance.Register<UI.GameSettingChangeData>(Msg.Setting, OnSettingChange);
        }

        private void OnSettingChange(UI.GameSettingChangeData data)
        {
            // Only these two setting names are handled, and any other setting is ignored.
            if(data.name == "Setting_BGM")
                SetBgmOn(data.isOn);
            else if(data.name == "Setting_FX")
                SetSfxOn(data.isOn);
        }

        public void SetBgmOn(bool isOn)
        {
            // The check writes only when the state differs, and the result is always mute = !isOn.
            // For example, isOn false makes mute true.
            if(BgmSource.mute == isOn)
                BgmSource.mute = !isOn;
        }
        
        public void SetSfxOn(bool isOn)
        {
            if (SfxSource.mute == isOn)
                SfxSource.mute = !isOn;
        }
        
        public void SetBgmVolume(float volume)
        {
            BgmSource.volume = volume;
        }
        
        public void SetSfxVolume(float volume)
        {
            SfxSource.volume = volume;
        }
        
        /// <summary>
        /// Toggles mute like SetBgmOn instead of stopping or restarting the clip, so muted music
        /// keeps playing silently.
        /// </summary>
        public void PlayBgm(bool play)
        {
            if(BgmSource.mute == play)
                BgmSource.mute = !play;
        }
        
        public void PlaySfx(string sfxName)
        {
            SfxSource.PlayOneShot(AssetManager.instance.GetFromTypeGroup<AudioClip>(sfxName));
        }
        
        public void PlaySfxAsync(string sfxName)
        {
            // Loads the clip by file path asynchronously and plays it in the callback, so the
            // sound starts only once loading finishes.
            AssetManager.Instance.GetAsync<AudioClip>(AssetHelper.AudioFile(sfxName), clip => SfxSource.PlayOneShot(clip));
        }
        
        (AudioClip, float) _lastSfx;
        
        public void PlaySfxNoCollide(string sfxName)
        {
            float time = Time.time;
            AudioClip clip = AssetManager.instance.GetFromTypeGroup<AudioClip>(sfxName);
            // Skips the same clip while its previous play is still within its length. A 0.5 s clip
            // played at Time.time 10.0 is ignored at 10.3 but plays at 10.6. A different clip
            // always plays and becomes the new reference.
            if(_lastSfx.Item1 != null && _lastSfx.Item1 == clip && time - _lastSfx.Item2 < _lastSfx.Item1.length)
                return;
            SfxSource.PlayOneShot(clip);
            _lastSfx.Item1 = clip;
            _lastSfx.Item2 = time;
        }

        public void PlayClickSfx()
        {
            Singleton<SoundManager>.instance.PlaySfxNoCollide("Sfx_Click");
        }
    }
}
