// Stand-in for Unity's audio types (AudioSource, AudioClip): nothing is heard; a source keeps its settings.

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public bool loop { get; set; }

        public bool mute { get; set; }

        public bool playOnAwake { get; set; } = true;

        public float volume { get; set; } = 1f;

        /// <summary>Nothing is heard here.</summary>
        public void Play()
        {
        }

        public void PlayOneShot(AudioClip clip)
        {
        }
    }

    public sealed class AudioClip : Object
    {
        /// <summary>Seconds.</summary>
        public float length { get; set; }
    }
}
