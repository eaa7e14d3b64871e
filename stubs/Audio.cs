// Stand-in for the game engine's audio (AudioSource, AudioClip, AudioListener, filters). Nothing is
// heard: a source plays for its clip's length in scaled time, and every Play is logged for the host.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioBehaviour : Behaviour
    {
    }

    public sealed class AudioClip : Object
    {
        internal float lengthField;

        internal AudioClip()
        {
        }

        public float length { get { return this.lengthField; } }
    }

    public sealed class AudioSource : AudioBehaviour
    {
        internal static readonly List<AudioSource> all = new List<AudioSource>();
        internal static readonly List<StandIn.PlayedSound> played = new List<StandIn.PlayedSound>();
        private float remaining;

        public AudioSource()
        {
            all.Add(this);
        }

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float minDistance { get; set; } = 1f;
        public bool isPlaying { get { return this.remaining > 0f; } }

        public void Play()
        {
            if (this.clip is null)
            {
                return;
            }
            this.remaining = this.clip.length;
            played.Add(new StandIn.PlayedSound(this.clip.name, this.name, this.volume, this.maxDistance, this));
        }

        public void Stop()
        {
            this.remaining = 0f;
        }

        internal static void StepAll()
        {
            all.RemoveAll(s => s.destroyed);
            foreach (AudioSource source in all)
            {
                if (source.remaining > 0f)
                {
                    // Time left here counts down by the scaled deltaTime and ignores pitch, unlike
                    // Unity, whose audio plays on unscaled time at a speed set by pitch, so
                    // isPlaying can end at a different moment.
                    source.remaining -= Time.deltaTime;
                }
            }
        }
    }

    public class AudioListener : AudioBehaviour
    {
    }

    public sealed class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
    }

    public sealed class AudioHighPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
    }
}
