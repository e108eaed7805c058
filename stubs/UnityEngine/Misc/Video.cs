// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;

namespace UnityEngine.Video
{
    /// <summary>Where a video player takes its video from.</summary>
    public enum VideoSource
    {
        VideoClip,
        Url
    }

    /// <summary>Where a video player sends its sound.</summary>
    public enum VideoAudioOutputMode
    {
        None,
        AudioSource,
        Direct,
        APIOnly
    }

    /// <summary>How a video fits its target.</summary>
    public enum VideoAspectRatio
    {
        NoScaling,
        FitVertically,
        FitHorizontally,
        FitInside,
        FitOutside,
        Stretch
    }

    /// <summary>A video asset: its size and length.</summary>
    public class VideoClip : Object
    {
        public uint width { get; set; } = 1280;
        public uint height { get; set; } = 720;
        public double length { get; set; }
        public double frameRate { get; set; } = 30;
        public string originalPath { get; set; }
    }

    /// <summary>
    /// A video player that keeps its settings and plays in game time: Prepare makes it prepared (with a texture of the
    /// clip's size); playing advances time with the frame loop and ends at the clip's length unless looping.
    /// </summary>
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        private Texture m_Texture;

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        public VideoSource source { get; set; }
        public VideoClip clip { get; set; }
        public string url { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public bool waitForFirstFrame { get; set; } = true;
        public bool skipOnDrop { get; set; } = true;
        public float playbackSpeed { get; set; } = 1f;
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public VideoAspectRatio aspectRatio { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Camera targetCamera { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool isPaused => isPrepared && !isPlaying;
        public double time { get; set; }
        public long frame => (long)(time * (clip?.frameRate ?? 30));
        public double length => clip?.length ?? 0;
        public Texture texture => m_Texture;

        /// <summary>
        /// The audio track calls do nothing in this stub, unlike Unity, which enables the track and
        /// routes its sound.
        /// </summary>
        public void EnableAudioTrack(ushort trackIndex, bool enabled) { }
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { }

        public void Prepare()
        {
            if (source == VideoSource.VideoClip && clip == null && string.IsNullOrEmpty(url))
            {
                errorReceived?.Invoke(this, "No video to prepare");
                return;
            }
            // No frames are decoded, so the texture stays blank at the clip's size, unlike Unity,
            // which draws the video into it.
            m_Texture = targetTexture ?? (Texture)new Texture2D((int)(clip?.width ?? 1280), (int)(clip?.height ?? 720));
            isPrepared = true;
            // prepareCompleted fires synchronously inside Prepare, unlike Unity, where preparation
            // runs asynchronously and the event is raised later.
            prepareCompleted?.Invoke(this);
        }

        public void Play()
        {
            if (!isPrepared) Prepare();
            if (!isPrepared) return;
            isPlaying = true;
            started?.Invoke(this);
            VideoClock.Track(this);
        }

        public void Pause() => isPlaying = false;
        public void Stop()
        {
            isPlaying = false;
            time = 0;
        }

        internal void Advance(float dt)
        {
            if (!isPlaying || !isActiveAndEnabled) return;
            time += dt * playbackSpeed;
            if (length > 0 && time >= length)
            {
                loopPointReached?.Invoke(this);
                if (isLooping) time %= length;
                else
                {
                    time = length;
                    isPlaying = false;
                }
            }
        }
    }

    /// <summary>Advances playing videos each frame.</summary>
    internal sealed class VideoClock : MonoBehaviour
    {
        private static VideoClock s_Instance;
        private static readonly System.Collections.Generic.List<VideoPlayer> s_Players = new System.Collections.Generic.List<VideoPlayer>();

        internal static void Track(VideoPlayer p)
        {
            if (!s_Players.Contains(p)) s_Players.Add(p);
            if (s_Instance == null)
            {
                GameObject go = new GameObject("VideoClock") { hideFlags = HideFlags.HideAndDontSave };
                s_Instance = go.AddComponent<VideoClock>();
            }
        }

        private void Update()
        {
            s_Players.RemoveAll(p => !p);
            foreach (VideoPlayer p in s_Players.ToArray()) p.Advance(Time.deltaTime);
        }
    }
}

namespace UnityEngine
{

    /// <summary>A sound source; settings kept as set, plays in game time (nothing is heard).</summary>
    public class AudioSource : Behaviour
    {
        private float m_StartedAt;
        private bool m_Playing;

        public bool playOnAwake { get; set; } = true;
        public bool loop { get; set; }
        public bool isPlaying => m_Playing;
        public float time => m_Playing ? Time.time - m_StartedAt : 0f;

        public void Play()
        {
            m_Playing = true;
            m_StartedAt = Time.time;
        }
        public void Stop() => m_Playing = false;
        public void Pause() => m_Playing = false;
        public void UnPause() => m_Playing = true;
    }
}
