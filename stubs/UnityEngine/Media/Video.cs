// Stand-in for UnityEngine.Video's VideoPlayer, VideoClip and VideoRenderMode (no decoding: a clip is a length,
// a frame rate and a size; build one with new VideoClip("Ident", 5.0)).
using System;

namespace UnityEngine.Video
{
    public enum VideoRenderMode
    {
        CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4
    }

    public sealed class VideoClip : Object
    {
        VideoClip()
        {
        }

        // Stand-in: a clip of a length in seconds.
        public VideoClip(string name, double length, double frameRate = 30, uint width = 1920, uint height = 1080)
        {
            this.name = name;
            this.length = length;
            this.frameRate = frameRate;
            this.width = width;
            this.height = height;
        }

        public double length { get; private set; }
        public double frameRate { get; private set; }
        public ulong frameCount { get { return (ulong)Math.Round(length * frameRate); } }
        public uint width { get; private set; }
        public uint height { get; private set; }
    }

    // Prepare completes (prepareCompleted) at the next Update; Play prepares if needed, and "started" is sent at
    // the Update where playback begins. Time then advances by unscaled time; at the end
    // loopPointReached is sent, and the player stops unless isLooping.
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler loopPointReached;
        public event EventHandler seekCompleted;
        public event FrameReadyEventHandler frameReady;

        [SerializeField] VideoClip m_Clip;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] bool m_Looping;
        [SerializeField] VideoRenderMode m_RenderMode = VideoRenderMode.MaterialOverride;
        [SerializeField] bool m_SendFrameReadyEvents;
        [NonSerialized] bool preparing, prepared, playing, paused, startPending, seekPending;
        [NonSerialized] double clock;
        [NonSerialized] long lastFrame = -1;
        [NonSerialized] Texture tex;

        public VideoClip clip
        {
            get { return m_Clip; }
            set
            {
                if (value != m_Clip)
                {
                    Stop();
                    tex = null;
                }
                m_Clip = value;
            }
        }

        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public bool isLooping { get { return m_Looping; } set { m_Looping = value; } }
        /// <summary>
        /// The render mode is only stored here: no frames are decoded or drawn to a camera,
        /// material or render texture, whatever the mode, unlike Unity.
        /// </summary>
        public VideoRenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
        public bool sendFrameReadyEvents { get { return m_SendFrameReadyEvents; } set { m_SendFrameReadyEvents = value; } }

        public bool isPrepared { get { return prepared; } }
        public bool isPlaying { get { return playing && !paused; } }
        public bool isPaused { get { return paused; } }
        public double length { get { return m_Clip != null ? m_Clip.length : 0; } }
        public ulong frameCount { get { return m_Clip != null ? m_Clip.frameCount : 0; } }
        public float frameRate { get { return m_Clip != null ? (float)m_Clip.frameRate : 0; } }

        public Texture texture
        {
            get
            {
                if (!prepared || m_Clip == null)
                {
                    return null;
                }
                return tex ?? (tex = new Texture2D((int)m_Clip.width, (int)m_Clip.height));
            }
        }

        public double time
        {
            get { return clock; }
            set
            {
                clock = Math.Max(0, Math.Min(value, length));
                seekPending = true;
            }
        }

        public long frame
        {
            get { return prepared ? Math.Min((long)(clock * frameRate), Math.Max(0, (long)frameCount - 1)) : -1; }
            set { time = frameRate > 0 ? value / (double)frameRate : 0; }
        }

        bool Live { get { return enabled && gameObject.activeInHierarchy; } }

        public void Prepare()
        {
            if (m_Clip != null && !prepared && Live)
            {
                preparing = true;
            }
        }

        public void Play()
        {
            if (m_Clip == null || !Live)
            {
                return;
            }
            if (!playing && clock >= length)
            {
                clock = 0;
            }
            if (!playing || paused)
            {
                startPending = true;
            }
            playing = true;
            paused = false;
            Prepare();
        }

        public void Pause()
        {
            if (m_Clip == null || !Live)
            {
                return;
            }
            Prepare();
            playing = true;
            paused = true;
            startPending = false;
        }

        public void Stop()
        {
            playing = paused = preparing = prepared = startPending = seekPending = false;
            clock = 0;
            lastFrame = -1;
        }

        public void StepForward()
        {
            if (!prepared)
            {
                return;
            }
            Pause();
            time = Math.Min(length, (frame + 1) / (double)frameRate);
        }

        void OnEnable()
        {
            if (m_PlayOnAwake)
            {
                Play();
            }
        }

        void OnDisable()
        {
            Stop();
        }

        void Update()
        {
            if (preparing)
            {
                preparing = false;
                prepared = true;
                prepareCompleted?.Invoke(this);
                if (!prepared)
                {
                    return;
                }
            }
            if (!prepared)
            {
                return;
            }
            if (seekPending)
            {
                seekPending = false;
                seekCompleted?.Invoke(this);
            }
            if (playing && !paused)
            {
                if (startPending)
                {
                    startPending = false;
                    started?.Invoke(this);
                }
                else
                {
                    clock += Time.unscaledDeltaTime;
                    if (clock >= length)
                    {
                        if (m_Looping)
                        {
                            clock = length > 0 ? clock % length : 0;
                        }
                        else
                        {
                            clock = length;
                            playing = false;
                        }
                        loopPointReached?.Invoke(this);
                    }
                }
            }
            if (m_SendFrameReadyEvents && prepared && frame != lastFrame)
            {
                lastFrame = frame;
                frameReady?.Invoke(this, lastFrame);
            }
        }
    }
}
