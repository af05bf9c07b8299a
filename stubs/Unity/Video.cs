// Stand-in for UnityEngine.Video. No movie is decoded: a movie started with Play ends on the next
// frame, through loopPointReached as a movie that played to its end.
namespace UnityEngine.Video
{
    public enum VideoRenderMode
    {
        CameraFarPlane,
        CameraNearPlane,
        RenderTexture,
        MaterialOverride,
        APIOnly,
    }

    public enum VideoAudioOutputMode
    {
        None,
        AudioSource,
        Direct,
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        bool playing;
        AudioSource audioTarget;

        public string url { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public Camera targetCamera { get; set; }

        public event EventHandler loopPointReached;

        public bool isPlaying { get { return playing; } }

        /// <summary>
        /// Only keeps the source and ignores trackIndex; Unity's VideoPlayer sends that audio track
        /// to the given AudioSource, while here no sound is ever played.
        /// </summary>
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
            audioTarget = source;
        }

        public void Play()
        {
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }

        void Update()
        {
            if (!playing)
                return;
            playing = false;
            Debug.Log("Movie " + url + " is not decoded here; it ends at once.");
            loopPointReached?.Invoke(this);
        }
    }
}
