/*
 * Shows a VideoClip as a sprite-like quad: the mesh is sized from the clip's pixels and
 * pixelsPerUnit around a pivot, and the player's output texture, tint and flip reach the shader
 * through a per-renderer MaterialPropertyBlock. Enabling hides the renderer and calls Setup, which
 * builds mesh and material, subscribes player events and waits for preparation; PrepareCompleted
 * then reveals the quad and either plays (play mode) or shows a paused first frame (editor). In
 * play mode loop ends may pause the video or insert a random delay, and a zero time scale pauses
 * it until time runs again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Video;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace VideoSprite
{
    [RequireComponent(
		 typeof(VideoPlayer),
		 typeof(MeshFilter),
		 typeof(MeshRenderer))]
    [DisallowMultipleComponent, ExecuteInEditMode]
    public class VideoSpriteBehaviour : MonoBehaviour
	{
		/// <summary>
		/// Shader used for the shared fallback material when no customMaterial is set.
		/// </summary>
		private const string defaultShaderPath = "Sprites/Default";
		private const bool ShareMaterial = false;

		/// <summary>
		/// Property IDs are looked up once and used by the block writes below for the texture, the
		/// per-renderer tint and the flip.
		/// </summary>
		private static readonly int mainTexPropertyId = Shader.PropertyToID("_MainTex");
		private static readonly int colorPropertyId = Shader.PropertyToID("_RendererColor");
		private static readonly int flipPropertyId = Shader.PropertyToID("_Flip");

		/// <summary>
		/// Two triangles over the corners in PopulateMesh's order: bottom-left, bottom-right,
		/// top-left, top-right; the UVs map those corners onto the whole texture.
		/// </summary>
		private static readonly int[] Triangles = { 0, 2, 1, 2, 3, 1 };
		private static readonly Vector2[] UVs = {
			new Vector2(0f, 0f), new Vector2(1f, 0f),
			new Vector2(0f, 1f), new Vector2(1f, 1f)
		};

		/// <summary>
		/// Static, so one fallback material is created lazily and shared by every instance.
		/// </summary>
		private static Material defaultMaterial;

		/// <summary>
		/// Reused for every property write; GetMaterialProperties refills it from the renderer
		/// first so earlier values survive.
		/// </summary>
		private MaterialPropertyBlock materialPropertiesCache;

		[SerializeField, Tooltip("Sprite tint color.")]
		private Color color = Color.white;
		[SerializeField, Tooltip("Flip sprite by X-axis.")]
		private bool flipX;
		[SerializeField, Tooltip("Flip sprite by Y-axis.")]
		private bool flipY;
		[SerializeField, Tooltip("Material to use for rendering. Default video sprite material will be used if not provided.")]
		private Material customMaterial;

		/// <summary>
		/// Clip pixels per world unit; e.g. a 1920x1080 clip at 108 gives a quad about 17.8 by 10
		/// units.
		/// </summary>
		[SerializeField] protected float pixelsPerUnit = 108f;
		[SerializeField] protected Vector2 pivot = new Vector2(.5f, .5f);

		/// <summary>
		/// Range in seconds for the pause between loops; a random wait is only used when both ends
		/// are above zero.
		/// </summary>
		[SerializeField] private Vector2 randomDelay = new Vector2(0, 0);
		[SerializeField] private bool autoPlay = true;
		[SerializeField] private int startFrame = -1;
		/// <summary>
		/// When set, the quad is tinted clear while a wait or a non-autoPlay pause holds the video.
		/// </summary>
		[SerializeField] private bool hideDuringWait = true;

		/// <summary>
		/// True until the first random wait starts in play mode and reset on disable, so the first
		/// wait after enabling is shortened.
		/// </summary>
		private bool firstStart = true;
		/// <summary>
		/// Copied to the player's sendFrameReadyEvents in Setup.
		/// </summary>
		[SerializeField] private bool hintNeedsFrameReady;

		private float waitTime;
		private float waitTimer;

		private MeshFilter MeshFilter => GetComponent<MeshFilter>();
		private MeshRenderer MeshRenderer => GetComponent<MeshRenderer>();
		private VideoPlayer VideoPlayer => GetComponent<VideoPlayer>();
		/// <summary>
		/// Times a seek; seekCompleted stores the elapsed milliseconds in lastSeekTime.
		/// </summary>
		private Stopwatch seekTimer = new Stopwatch();

		private uint ClipHeight => Clip.height;
		private uint ClipWidth => Clip.width;

		private bool NeedsFrameReady => hintNeedsFrameReady;

		/// <summary>
		/// The tint currently written to the property block, which can differ from the serialized
		/// color while the quad is hidden.
		/// </summary>
		private Color liveColor;
		/// <summary>
		/// Marks a pause made because time scale is zero, so Update knows to resume it and Playing
		/// still reports true meanwhile.
		/// </summary>
		private bool pausedForTimeScale;

		public Mesh Mesh
		{
			get
			{
				// Creates the mesh on first access so callers never receive a missing mesh.
				if (!MeshFilter.sharedMesh) InitializeMeshFilter();
				return MeshFilter.sharedMesh;
			}
		}

		/// <summary>
		/// Setting Color or a flip writes straight into the property block instead of only storing
		/// the value.
		/// </summary>
		public Color Color { get => liveColor; set => SetMaterialColor(value); }
		public bool FlipX { get => flipX; set => SetMaterialFlip(value, FlipY); }
		public bool FlipY { get => flipY; set => SetMaterialFlip(FlipX, value); }
		public Material Material { get => GetMaterial(); set => SetMaterial(value); }
		public Vector2 Pivot
		{
			get => pivot;
			set
			{
				// Rebuilds only on an actual change, since PopulateMesh clears and refills the
				// mesh.
				if (pivot == value) return;
				pivot = value;
				PopulateMesh();
			}
		}
		public VideoClip Clip => VideoPlayer.clip;
		public bool Configured => CheckConfigured();
		public bool Prepared => VideoPlayer.isPrepared;
		public bool Playing => pausedForTimeScale || VideoPlayer.isPlaying;
		/// <summary>
		/// Seconds left in the clip while it plays, otherwise zero.
		/// </summary>
		public double TimeLeft => VideoPlayer.isPlaying ? (VideoPlayer.length - VideoPlayer.time) : 0;
		public bool Paused => VideoPlayer.isPaused;
		public bool WaitingForLoop => false;
		public bool Stopped => !Playing;
		public long Frame => VideoPlayer.frame;
		public double TimeSeconds => VideoPlayer.time;
		/// <summary>
		/// e.g. 75.5 seconds is shown as 01:15.500.
		/// </summary>
		public string TimeFormatted => TimeSpan.FromSeconds(TimeSeconds).ToString(@"mm\:ss\.fff");

		public ulong ClipLengthFrames => Clip == null ? 0 : Clip.frameCount;
		/// <summary>
		/// A missing clip reports 0 frames but -1 seconds.
		/// </summary>
		public double ClipLengthSeconds => Clip == null ? -1 : Clip.length;

		public void EditorStop() { throw new InvalidOperationException("Cannot invoke EditorPlay during playmode or outside editor"); }
		public void EditorPause() { throw new InvalidOperationException("Cannot invoke EditorPlay during playmode or outside editor"); }
		public void EditorPlay() { throw new InvalidOperationException("Cannot invoke EditorPlay during playmode or outside editor"); }

		public void Play()
		{
			// Acts only in play mode on an active, enabled component; the output texture is bound
			// before playing so the quad shows the video.
			if (!Application.isPlaying) return;
			if (!isActiveAndEnabled) return;
			SetMaterialMainTex(VideoPlayer.texture);
			VideoPlayer.Play();
		}

		private void Update()
		{
			// Pauses when the game's time scale reaches zero and resumes when time runs again;
			// only a pause made here is undone here.
			if (Mathf.Approximately(Time.timeScale, 0))
			{
				if(!pausedForTimeScale && Playing)
				{
					pausedForTimeScale = true;
					VideoPlayer.Pause();
				}
			}
			else if(pausedForTimeScale)
			{
				pausedForTimeScale = false;
				VideoPlayer.Play();
			}
		}

		/// <summary>
		/// Milliseconds taken by the latest timed seek.
		/// </summary>
		private long lastSeekTime = 0;

		protected void Awake()
		{
			// Seeds the live tint from the serialized color before anything writes it to the
			// block.
			liveColor = color;

			// Disable the component early in case the video clip has not yet been assigned.
			if (!CheckConfigured())
			{
				if (Application.isPlaying) enabled = false;
				return;
			}

			// Prepare our clip!
			if (!VideoPlayer.isPrepared) VideoPlayer.Prepare();
		}

		protected void OnEnable()
		{
			// The renderer stays hidden until preparation completes and a texture is bound.
			MeshRenderer.enabled = false;

			if (!CheckConfigured())
				return;

			SetMaterialColor(Color);
			SetMaterialFlip(FlipX, FlipY);
			Setup();
		}

		protected void OnDisable()
		{
			// Resetting here gives the next enable a shortened first wait again.
			firstStart = true;
			TearDown();
			MeshRenderer.enabled = false;
		}

		/// <summary>
		/// The generated mesh is destroyed with the component only in play mode.
		/// </summary>
		protected void OnDestroy() { if (Application.isPlaying) Destroy(MeshFilter.sharedMesh); }

		/// <summary>
		/// Editor defaults when the component is added or reset: looping, no play on awake,
		/// material-override output and a renderer without shadows or probes.
		/// </summary>
		protected void Reset()
        {		
			VideoPlayer.playOnAwake = false;
			VideoPlayer.isLooping = true;
			VideoPlayer.renderMode = VideoRenderMode.MaterialOverride;
			
			// Configure renderer.
			MeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			MeshRenderer.receiveShadows = false;
			MeshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
			MeshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;

			// Assign stuff required by sprite.
			InitializeMeshRenderer();
			InitializeMeshFilter();
		}

		protected void OnValidate()
		{
			// Applies inspector edits to tint, flip, mesh and player events while the component is
			// active and a clip is set.
			liveColor = color;

			if (!CheckConfigured()) return;
			if (!isActiveAndEnabled) return;

			SetMaterialColor(Color);
			SetMaterialFlip(FlipX, FlipY);
			Setup();
		}

		protected void Setup()
		{
			// Order matters: mesh and material must exist before PopulateMesh, and handlers are
			// attached before an already-prepared player can run PrepareCompleted right away.
			if (!CheckConfigured()) return;

			if (!VideoPlayer.isPrepared) VideoPlayer.Prepare();

			// Assign stuff required by sprite.
			InitializeMeshFilter();
			InitializeMeshRenderer();

			// Update sprite.
			PopulateMesh();

			// Every handler subscribed here must be removed in TearDown; OnValidate calls Setup
			// again while enabled, so each handler is removed before it is added.
			VideoPlayer.started -= VideoPlayer_Started;
			VideoPlayer.started += VideoPlayer_Started;
			VideoPlayer.sendFrameReadyEvents = NeedsFrameReady;
			VideoPlayer.seekCompleted -= VideoPlayer_seekCompleted;
			VideoPlayer.seekCompleted += VideoPlayer_seekCompleted;
			VideoPlayer.frameReady -= VideoPlayer_frameReady;
			VideoPlayer.frameReady += VideoPlayer_frameReady;

			VideoPlayer.loopPointReached -= VideoPlayer_LoopPointReached;
			VideoPlayer.loopPointReached += VideoPlayer_LoopPointReached;

			VideoPlayer.prepareCompleted -= VideoPlayer_PrepareCompleted;
			// When the player is already prepared the handler runs directly; otherwise it is
			// attached and waits for the event.
			if (VideoPlayer.isPrepared) VideoPlayer_PrepareCompleted(VideoPlayer);
			else VideoPlayer.prepareCompleted += VideoPlayer_PrepareCompleted;
		}

		/// <summary>
		/// Removes every handler Setup adds and, when a clip is set, stops the player.
		/// </summary>
		protected void TearDown()
		{
			VideoPlayer.started -= VideoPlayer_Started;
		    VideoPlayer.frameReady -= VideoPlayer_frameReady;

			VideoPlayer.seekCompleted -= VideoPlayer_seekCompleted;
			VideoPlayer.loopPointReached -= VideoPlayer_LoopPointReached;

		    VideoPlayer.prepareCompleted -= VideoPlayer_PrepareCompleted;
		    if (!CheckConfigured()) return;
		    VideoPlayer.Stop();
		}

        protected void InitializeMeshFilter()
        {
	        // An existing mesh is kept, so PopulateMesh refills the same mesh object rather than
	        // replacing it.
	        if (MeshFilter.sharedMesh) return;
	        MeshFilter.sharedMesh = new Mesh();
	        MeshFilter.sharedMesh.name = "Generated Video Sprite Mesh";
        }

        private void InitializeMeshRenderer()
		{
			// Resolves the material when none is assigned or a customMaterial is set; otherwise
			// the renderer keeps the material it has.
			if (!Material || customMaterial) ValidateMaterial();
		}

		private void ValidateMaterial()
		{
			if (!defaultMaterial)
			{
				defaultMaterial = new Material(Shader.Find(defaultShaderPath));	
			}
			
			// customMaterial wins; without it the shared default material is assigned.
			if (customMaterial && Material != customMaterial)
				Material = customMaterial;
			else if (!customMaterial && Material != defaultMaterial)
				Material = defaultMaterial;
		}

		private Material GetMaterial()
		{
			// Play mode uses the renderer's instance material and edit mode the shared one;
			// reading .material in play mode gives this renderer its own copy.
			return Application.isPlaying ? MeshRenderer.material : MeshRenderer.sharedMaterial;
		}

		private void SetMaterial(Material newMaterial)
		{
			if (Application.isPlaying) MeshRenderer.material = newMaterial;
			else MeshRenderer.sharedMaterial = newMaterial;
		}

		private void SetMaterialFlip(bool flipX, bool flipY)
		{
			this.flipX = flipX;
			this.flipY = flipY;

			var block = GetMaterialProperties();
			// Each axis is stored as plus or minus one, e.g. flipX alone gives (-1, 1).
			block.SetVector(flipPropertyId, new Vector4(FlipX ? -1 : 1, FlipY ? -1 : 1));
			MeshRenderer.SetPropertyBlock(block);
		}

		private MaterialPropertyBlock GetMaterialProperties()
		{
			if (materialPropertiesCache == null)
				materialPropertiesCache = new MaterialPropertyBlock();
			// Reading back the renderer's current block keeps the texture, tint and flip set by
			// other calls when one property changes.
			MeshRenderer.GetPropertyBlock(materialPropertiesCache);
			return materialPropertiesCache;
		}

		private void SetMaterialMainTex(Texture newMainTex)
		{
			var block = GetMaterialProperties();
			block.SetTexture(mainTexPropertyId, newMainTex);
			MeshRenderer.SetPropertyBlock(block);
		}

		private void SetMaterialColor(Color newColor)
		{
			liveColor = newColor;
			var block = GetMaterialProperties();
			block.SetColor(colorPropertyId, newColor);
			MeshRenderer.SetPropertyBlock(block);
		}

		private void PopulateMesh()
		{
			var mesh = Mesh;
			// Cleared first, so with no clip the mesh stays empty and nothing draws.
			mesh.Clear();

			if (!CheckConfigured())
				return;

			var rect = GetRect();

			var vertices = new Vector3[4];
			vertices[0] = new Vector3(rect.xMin, rect.yMin, 0);
			vertices[1] = new Vector3(rect.xMax, rect.yMin, 0);
			vertices[2] = new Vector3(rect.xMin, rect.yMax, 0);
			vertices[3] = new Vector3(rect.xMax, rect.yMax, 0);

			mesh.vertices = vertices;
			mesh.triangles = Triangles;
			mesh.uv = UVs;
		}

		private Rect GetRect()
		{
			// Size in units is clip pixels over pixelsPerUnit, offset so the pivot sits at the
			// origin; e.g. 216x108 pixels at 108 with pivot (0.5, 0.5) gives x -1, y -0.5, width
			// 2, height 1.
			var width = ClipWidth / pixelsPerUnit;
			var height = ClipHeight / pixelsPerUnit;
			var x = -(width * pivot.x);
			var y = -(height * pivot.y);
			return new Rect(x, y, width, height);
		}

		protected bool CheckConfigured()
		{
			// A missing clip is the only failing case; the warning is logged in play mode only.
			if (!Clip)
			{
				if (Application.isPlaying) Debug.LogWarning($"{name} has no video clip; won't play.", gameObject);
				return false;
			}

			return true;
		}

		protected void VideoPlayer_PrepareCompleted(VideoPlayer source)
		{
            // Play mode starts playback, while the editor shows a paused preview.
            if (Application.isPlaying) VideoPlayer_PrepareCompletedPlayMode(source);
            else VideoPlayer_PrepareCompletedEditMode(source);
		}
		public void SeekTime(double time)
		{
			// Starts timing the seek; the timer is read when seekCompleted fires.
			seekTimer.Restart();
			VideoPlayer.time = time;
		}

		public void SeekFrame(long frame)
		{
			seekTimer.Restart();
			VideoPlayer.frame = frame;
		}

		public void StepBackwards()
		{
			EditorPause();
			SeekFrame(Frame - 1);
		}

		public void StepForward()
		{
			EditorPause();
			VideoPlayer.StepForward();
			QueuePlayerLoopUpdate();
		}

		private void VideoPlayer_seekCompleted(VideoPlayer source)
		{
			// Only a seek started through SeekTime or SeekFrame has a running timer to record.
			if (seekTimer.IsRunning)
			{
				seekTimer.Stop();
				lastSeekTime = seekTimer.ElapsedMilliseconds;
			}

			// Playing and then pausing leaves the player paused after any seek, even if it was
			// playing before.
			VideoPlayer.Play();
            VideoPlayer.Pause();
			QueuePlayerLoopUpdate();
		}

		private void QueuePlayerLoopUpdate()
		{
		}

		protected void VideoPlayer_Started(VideoPlayer source)
		{
            if (Application.isPlaying) VideoPlayer_StartedPlayMode(source);
            else VideoPlayer_StartedEditMode(source);
		}

		protected void VideoPlayer_StartedPlayMode(VideoPlayer source)
		{
			// With hiding on, starting playback restores the serialized tint, undoing a clear tint
			// set during a wait.
			if(hideDuringWait && VideoPlayer.isPlaying)
            {
				Color = color;
            }
		}

		protected void VideoPlayer_StartedEditMode(VideoPlayer source)
		{
		}

		protected void VideoPlayer_LoopPointReached(VideoPlayer source)
		{
			// At each loop end in play mode: without autoPlay the video pauses and may hide, with
			// a random delay it waits before continuing, and otherwise nothing is done here.
			if(Application.isPlaying)
			{
				if(!autoPlay)
                {
					VideoPlayer.Pause();
					if(hideDuringWait)
						Color = Color.clear;
                }
				else if(HasRandomWait)
					StartCoroutine(LoopWait());
			}
		}

		private IEnumerator LoopWait()
		{
			// Pauses and optionally hides, waits a random time within randomDelay, then restores
			// the tint and resumes.
			if(hideDuringWait)
				Color = Color.clear;

			VideoPlayer.Pause();

			// e.g. randomDelay (2, 6) picks a wait between 2 and 6 seconds.
			waitTime = UnityEngine.Random.Range(randomDelay.x, randomDelay.y);
			waitTimer = 0;

			// The first wait gets a head start between randomDelay.x/2 and waitTime/2; e.g. x 2
			// and waitTime 6 give a head start of 1 to 3, leaving 3 to 5 seconds.
			if (firstStart)
				waitTimer += UnityEngine.Random.Range(randomDelay.x / 2f, waitTime / 2f);

			while (waitTimer < waitTime)
            {
				// Time.deltaTime is scaled by time scale, so the wait does not advance while time
				// is frozen.
				waitTimer += Time.deltaTime;
				yield return null;
            }

			// Restores the serialized color, not a Color set at runtime.
			Color = color;
			VideoPlayer.Play();
		}

		/// <summary>If we're starting our beep with some random wait time, we should actually initialize the video before then dang.</summary>
		private bool HasRandomWait => randomDelay.x > 0 && randomDelay.y > 0;

		protected void VideoPlayer_frameReady(VideoPlayer source, long frameIdx)
        {

        }

		/// <summary>
		/// Reveals the quad, rebuilds it for the clip size, binds the output texture and plays; on
		/// the first start it then pauses for non-autoPlay or hands off to a random wait, and
		/// firstStart is cleared only on that random-wait path.
		/// </summary>
		protected void VideoPlayer_PrepareCompletedPlayMode(VideoPlayer source)
        {
			// Ensure we're still active, or else skip this nonsense.
			if (isActiveAndEnabled)
			{
				MeshRenderer.enabled = true;
				PopulateMesh();

				SetMaterialMainTex(VideoPlayer.texture);
				VideoPlayer.Play();

				// We have a special case, which is in the player we may want to start up a random wait time from the beginning.
				if(firstStart)
                {
					if (!autoPlay)
					{
						VideoPlayer.Pause();
						if (hideDuringWait)
							Color = Color.clear;
					}
					else if (HasRandomWait)
                    {
                        VideoPlayer.Pause();
						// StartCoroutine runs LoopWait up to its first yield before firstStart is
						// cleared, so the first wait still sees it true and is shortened.
						StartCoroutine(LoopWait());
						firstStart = false;
						return;
					}
				}
			}
			else
			{
				Debug.LogWarning("Player disabled before we had a chance to play!");
			}
		}

		protected void VideoPlayer_PrepareCompletedEditMode(VideoPlayer source)
		{
			// Ensure we're still active, or else skip this nonsense.
			if (isActiveAndEnabled)
			{
				MeshRenderer.enabled = true;
				PopulateMesh();

				SetMaterialMainTex(VideoPlayer.texture);
				// Rewinds to the start and plays then pauses, leaving a still of the first frame
				// as the editor preview.
				VideoPlayer.time = 0;
				VideoPlayer.Play();
				VideoPlayer.Pause();
				QueuePlayerLoopUpdate();
			}
			else
			{
				Debug.LogWarning("Player disabled before we had a chance to play!");
			}
		}

	}
}
