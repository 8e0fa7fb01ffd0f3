// Stand-in for the engine's AudioSource and AudioClip (UnityEngine): nothing is heard; a source counts as playing from Play
// until its clip's length has passed (on the unscaled clock, at its pitch), or until Stop, unless it loops.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            // The stream flag is ignored and no sample data is kept, only the counts that give the
            // length.
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        // Play state; a copy made by Instantiate starts silent.
        [NonSerialized] private bool playing, paused;
        [NonSerialized] private float startTime, pausedAt, oneShotEnd;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }

        /// <summary>
        /// A negative pitch counts forward here at its size, where the engine plays such a clip
        /// backwards.
        /// </summary>
        private float Rate => Mathf.Abs(pitch);

        public bool isPlaying
        {
            get
            {
                if (Time.unscaledTime < oneShotEnd)
                {
                    return true;
                }
                return playing && !paused && clip != null && (loop || Elapsed() < clip.length);
            }
        }

        // Seconds into the clip.
        public float time
        {
            get
            {
                if (clip == null || clip.length <= 0f || !playing)
                {
                    return 0f;
                }
                float t = Mathf.Max(0f, Elapsed());
                return loop ? t % clip.length : Mathf.Min(t, clip.length);
            }
            set
            {
                startTime = Time.unscaledTime - value / Mathf.Max(Rate, 1e-6f);
                pausedAt = value;
            }
        }

        public void Play() => PlayDelayed(0f);

        public void PlayDelayed(float delay)
        {
            playing = true;
            paused = false;
            startTime = Time.unscaledTime + delay;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null && Rate > 0f)
            {
                oneShotEnd = Mathf.Max(oneShotEnd, Time.unscaledTime + clip.length / Rate);
            }
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            oneShotEnd = 0f;
        }

        public void Pause()
        {
            if (playing && !paused)
            {
                pausedAt = Elapsed();
                paused = true;
            }
        }

        private float Elapsed() => paused ? pausedAt : (Time.unscaledTime - startTime) * Rate;
    }
}
