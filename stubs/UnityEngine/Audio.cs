// Stand-in for Unity's engine: AudioSource and AudioClip (play state only; nothing is heard) (not the engine).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public AudioClip(string name = "AudioClip", float length = 0f) { this.name = name; this.length = length; }
        // Seconds; 0 means unknown, and a source playing it stays playing until stopped.
        public float length { get; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        bool playing;
        float startTime;

        public bool isPlaying => playing && (clip == null || clip.length <= 0f || loop || Time.time - startTime < clip.length / System.Math.Max(pitch, 0.01f));

        public void Play() { playing = clip != null; startTime = Time.time; }
        public void Pause() => playing = false;
    }
}
