// Stand-in for the Unity engine: blank audio clips and AudioSource playback state (no sound is made).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        bool played;
        float playTime;

        public bool isPlaying
        {
            // No audio actually plays here. isPlaying is derived from Time.time elapsed since
            // Play, compared with the clip length.
            get { return played && gameObject.activeInHierarchy && enabled && clip != null && (loop || Time.time - playTime < clip.length); }
        }

        public void Play()
        {
            played = true;
            playTime = Time.time;
        }
    }
}
