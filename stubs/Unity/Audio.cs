// Stand-in for Unity's audio: sources keep their state (clip, volume, loop, playing, time) and
// their time runs with the frames; nothing is heard. A clip is there only when its file is.
using System;
using System.IO;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>
        /// The length comes from a WAV header; other formats are not decoded and have no known
        /// length, so they play until stopped.
        /// </summary>
        internal static AudioClip FromFile(string name, string file)
        {
            var clip = new AudioClip { name = name };
            byte[] d = File.ReadAllBytes(file);
            if (d.Length >= 44 && d[0] == 'R' && d[8] == 'W')
            {
                int byteRate = BitConverter.ToInt32(d, 28);
                int dataSize = BitConverter.ToInt32(d, 40);
                clip.length = byteRate > 0 ? (float)dataSize / byteRate : 0;
            }
            return clip;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        bool playing;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public bool loop { get; set; }
        public float time { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying { get { return playing; } }

        /// <summary>
        /// Starts the clip from its beginning; without a clip nothing plays.
        /// </summary>
        public void Play()
        {
            time = 0;
            playing = clip != null;
        }

        public void Stop()
        {
            playing = false;
            time = 0;
        }

        public void Pause()
        {
            playing = false;
        }

        void Update()
        {
            if (!playing)
                return;
            time += Time.deltaTime;
            if (clip.length > 0 && time >= clip.length)
            {
                if (loop)
                    time %= clip.length;
                else
                    Stop();
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public sealed class AudioMixerGroup : Object
    {
        /// <summary>
        /// Unity makes groups in an audio mixer asset; here the game's code makes them by name.
        /// </summary>
        public AudioMixerGroup(string name)
        {
            this.name = name;
        }
    }
}
