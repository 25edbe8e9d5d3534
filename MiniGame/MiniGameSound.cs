/*
 * Plays named sound effects through one AudioSource, looking clips up by asset name in a
 * dictionary built on awake from the inspector array.
 */
using System.Collections.Generic;
using Core;
using UnityEngine;

namespace MiniGame
{
    public class MiniGameSound : Singleton<MiniGameSound>
    {
        public bool soundOn;
        public AudioClip[] clips;

        private Dictionary<string, AudioClip> _clips;
        private AudioSource _audio;

        protected override void OnAwake()
        {
            _audio = GetComponent<AudioSource>();
            _clips = new();
            foreach (var iClip in clips)
            {
                // Dictionary.Add throws on a duplicate key, so every clip in the array needs a
                // distinct name.
                _clips.Add(iClip.name, iClip);
            }
        }

        private AudioClip GetClip(string clipName)
        {
            _clips.TryGetValue(clipName, out var clip);
            return clip;
        }

        public void PlayFx(string fxName)
        {
            // When muted, lookup is skipped; an unknown name returns null and plays nothing.
            if (!soundOn)
            {
                return;
            }

            var clip = GetClip(fxName);
            if (clip != null)
            {
                _audio.PlayOneShot(clip);
            }
        }

        public void PlayClickFx()
        {
            PlayFx("click");
        }
    }
}
