/*
 * Manages playback of a set of child AudioSources, switching between them with hard cuts or
 * LeanTween volume fades and tracking at most one running transition at a time. Every play or stop
 * request first cancels that transition, then picks the live source and drives volume, seeking and
 * play state through each source's AudioSourceProxyPort rather than the AudioSource itself.
 * Conductors register in a static map by GameObject name at Awake. ConductorProxyPort registers a
 * conductor under a port name, and ConductorProxyPlug keeps looking that name up until the port
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Global.Helpers;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZalnoFen.Audio
{
    /// <summary>
    /// A component that requires one or more <see cref="AudioSource"/> children, provides a way to manage their play.
    /// </summary>
    public class Conductor : ComponentCollection<AudioSource>
    {
        /// <summary>
        /// Shared by every Conductor and keyed by GameObject name, so two conductors with the same
        /// name cannot both register.
        /// </summary>
        static Dictionary<string, Conductor> conductorsByName = new Dictionary<string, Conductor>();

        /// <summary>
        /// Returns null when nothing is registered under the name.
        /// </summary>
        public static Conductor GetByName(string name) {
            Conductor maybe = null;
            conductorsByName.TryGetValue(name, out maybe);
            return maybe;
        }

        /// <summary>
        /// When set, every scene unload (any scene, not only this one's) frees the loaded clip data
        /// of the child sources.
        /// </summary>
        [SerializeField] private bool unloadAudioOnSceneUnload = false;
        private string registeredName;
            
        protected override void Awake()
        {
            base.Awake();
            // Registers under the name at Awake time, and OnDestroy removes that entry.
            conductorsByName.Add(name, this);
            // Assigned only after Add succeeds, so a conductor whose duplicate name made Add throw
            // never removes the other conductor's entry in OnDestroy.
            registeredName = name;

            SceneManager.sceneUnloaded += SceneUnloaded;
        }

        protected virtual void OnDestroy() {
            if (registeredName != null) {
                conductorsByName.Remove(registeredName);
            }
            SceneManager.sceneUnloaded -= SceneUnloaded;
        }

        /// <summary>
        /// The one transition this conductor tracks. Completion callbacks or CancelTransition clear
        /// it, and CancelTransition ignores any description that is not this one.
        /// </summary>
        private LeanTweenTransitionDescription runningTransition;
        
        /// <summary>
        /// Provides the current active audio source
        /// </summary>
        public override AudioSource LiveComponent
        {
            get
            {
                AudioSource live = null;
                // Returns the first playing source in components order and stops searching there,
                // so mid-crossfade the earlier index wins. Returns null when none is playing.
                for(int i = 0; live == null && i < components.Count; i++)
                {
                    var audio = components[i] as AudioSource;
                    // The cast gives null for non-AudioSource entries, and Unity's bool test also
                    // rejects destroyed sources.
                    if (audio && audio.isPlaying) {
                        live = audio;
                    }
                }
                return live;
            }
        }

        /// <summary>
        /// Name of the source most recently transitioned to
        /// </summary>
        public string PlayingComponentName { get; private set; }

        /// <summary>
        /// A child without a clip is not waiting.
        /// </summary>
        public bool WaitingForLoad =>
            components.Any(c => (c as AudioSource).clip && (c as AudioSource).clip.loadState == AudioDataLoadState.Loading);
        

        /// <summary>
        /// Stops any transition coroutines, determines the <see cref="LiveComponent"/> and stops it
        /// </summary>
        public void StopAllImmediate() {
            // Unlike StopAll, this leaves the stopped source's volume as it was.
            Debug.LogFormat("Conductor ({0}): StopAllImmediate", name);
            CancelRunningTransition();

            var active = LiveComponent;
            if (active) {
                // Only the first playing source found is stopped.
                active.GetComponent<AudioSourceProxyPort>().Stop();
            }
            
            PlayingComponentName = null;
        }

        /// <summary>
        /// Fades the live source to silence over duration and then stops it. With nothing playing
        /// or a duration of zero or less, it calls onComplete at once and returns COMPLETE.
        /// </summary>
        public virtual ITransitionDescription StopAll(float duration = 0f, LeanTweenType fadeOutEase = LeanTweenType.easeInQuad, System.Action onComplete = null)
        {
            Debug.LogFormat("Conductor ({0}): StopAll", name);
            CancelRunningTransition();
            
            var active = LiveComponent;
            if (!active) {
                onComplete?.Invoke();
                return LeanTweenTransitionDescription.COMPLETE;
            }

            var livePort = active.GetComponent<AudioSourceProxyPort>();
            
            // Cleared before the fade starts, so it is already null while the fade-out is still
            // audible.
            PlayingComponentName = null;
            
            if (duration <= 0f) {
                livePort.Volume = 0f;
                livePort.Stop();
                onComplete?.Invoke();
                return LeanTweenTransitionDescription.COMPLETE;
            }

            // Starts from the current volume, not from 1. For example, a source at 0.5 with
            // duration 2 takes the full 2 seconds to reach 0.
            var fade = LeanTween.value(gameObject, livePort.Volume, 0f, duration)
                .setEase(fadeOutEase)
                .setOnUpdate((float f) => {
                    livePort.Volume = f;
                })
                .setOnComplete(() => {
                    // Clears the tween slot and then the shared field. Every entry point cancels
                    // the previous transition first, so runningTransition still refers to this
                    // fade here.
                    runningTransition.primaryTween = null;
                    runningTransition = null;
                    livePort.Volume = 0f;
                    livePort.Stop();
                    onComplete?.Invoke();
                });

            // Stored so the next play or stop call, or CancelTransition, can cancel this fade.
            runningTransition = new LeanTweenTransitionDescription(fade);

            return runningTransition;
        }

        /// <summary>
        /// Finds the child by provided name and calls the more detailed method.
        /// </summary>
        public ITransitionDescription TransitionTo(string name, float duration = 0f,
            LeanTweenType fadeInEase = LeanTweenType.easeInQuad, LeanTweenType fadeOutEase = LeanTweenType.easeOutQuad,
            System.Action onComplete = null, int? timeSamples = 0)
        {
            // Throws for a null name, or for a name that GetChildByName cannot resolve, before any
            // playback changes.
            if (name == null) {
                throw new ArgumentNullException("name");
            }

            var child = GetChildByName(name);
            if (child == null) {
                throw new ArgumentException("No component with name " + name, "name");
            }

            return TransitionTo(child, duration, fadeInEase, fadeOutEase, onComplete, timeSamples);
        }

        /// <summary>
        /// There are three cases. Targeting the live source fades it back up to full volume. A
        /// duration of zero or less cuts hard. Otherwise the live source fades out while the target
        /// fades in over the same duration, and onComplete runs when the fade-in ends. A
        /// timeSamples of null and one of 0 both start the target at sample 0.
        /// </summary>
        public virtual ITransitionDescription TransitionTo(AudioSource sourceAudioSourceRaw, float duration = 0f, 
            LeanTweenType fadeInEase = LeanTweenType.easeInQuad, LeanTweenType fadeOutEase = LeanTweenType.easeOutQuad,
            System.Action onComplete = null, int? timeSamples = 0)
        {
            if (sourceAudioSourceRaw == null) {
                throw new ArgumentNullException("sourceAudioSourceRaw");
            }
            // Rejects sources outside this collection, so the live search and the fades only ever
            // touch owned children.
            if (!OwnsChild(sourceAudioSourceRaw)) {
                throw new ArgumentException("We don't own provided audio source!", "sourceAudioSourceRaw");
            }
            
            //kill any running tweens
            CancelRunningTransition();

            LTDescr fadeOutTween = null;

            LTDescr fadeInTween;
            var active = LiveComponent;
            var livePort = active ? active.GetComponent<AudioSourceProxyPort>() : null;
            var sourcePort = sourceAudioSourceRaw.GetComponent<AudioSourceProxyPort>();

            if (livePort && livePort != sourcePort) {
                Debug.LogFormat("Conductor ({2}): transition from {1} => {0}", sourcePort.name, livePort.name, name);
                
                // Layers count as subtracks of one piece when the new name starts with the first
                // six characters of the live name (all of a shorter one), compared without case.
                if (sourcePort.name.StartsWith(livePort.name.Substring(0,Math.Min(6, livePort.name.Length)), StringComparison.CurrentCultureIgnoreCase)) {
                    
                    // For matching layers, the new source starts at the live source's current
                    // sample, replacing whatever timeSamples the caller passed.
                    Debug.LogFormat("Found overlapping subtracks! {0} v {1}; setting samples {2}", livePort.name, sourcePort.name, livePort.TimeSamples);
                    timeSamples = livePort.TimeSamples;
                    // Wraps a position past the new clip's length. For example, live at 300000
                    // with a 200000-sample target gives 100000. A position exactly equal to the
                    // length wraps to 0.
                    if (sourcePort.Clip.samples <= timeSamples) {
                        var totalSamples = livePort.TotalPlaySamplePosition;
                        timeSamples = timeSamples % sourcePort.Clip.samples;
                        Debug.LogFormat("Found sample mismatch, {0} v {1}; trying {2} (total play samples: {3} for {4} loops)!", livePort.Clip.samples, sourcePort.Clip.samples, timeSamples, totalSamples, livePort.LoopCount);
                    }
                }
                else {
                    // Here the caller's timeSamples is kept as given.
                    Debug.LogFormat("Tracks do not overlap; not overriding time samples!");
                }
                

            }
            else {
                Debug.LogFormat("Conductor ({1}): transition from null => {0}", sourcePort.name, name);
            }

            // Set before any fade finishes, so it names the target even while a crossfade is in
            // progress.
            PlayingComponentName = sourcePort.name;

            // The target is already the live source. Its volume is restored without restarting or
            // seeking, and timeSamples is ignored.
            if (livePort == sourcePort) {

                // With no duration or already at full volume, it snaps to 1 and completes
                // synchronously.
                if (duration <= 0f || sourcePort.Volume >= 1f) {
                    Debug.LogFormat("Conductor ({0}): Self-transition causing early termination!", name);
                    sourcePort.Volume = 1f;
                    onComplete?.Invoke();
                    return LeanTweenTransitionDescription.COMPLETE;
                }

                // Fades up from the current volume, so a source at 0.8 only covers the remaining
                // 0.2 over the duration.
                var fadeBackIn = LeanTween.value(gameObject, sourcePort.Volume, 1f, duration)
                    .setEase(fadeInEase)
                    .setOnUpdate((float f) => {
                        sourcePort.Volume = f;
                    })
                    .setOnComplete(() => {
                        runningTransition.primaryTween = null;
                        runningTransition = null;
                        sourcePort.Volume = 1f;
                        onComplete?.Invoke();
                    });
                
                runningTransition = new LeanTweenTransitionDescription(fadeBackIn);
                
                return runningTransition;
            }

            // Hard cut: the old source is silenced and stopped before the target starts at full
            // volume.
            if (duration <= 0f) {
                
                if (livePort) {
                    livePort.Volume = 0f;
                    livePort.Stop();
                }

                sourcePort.Volume = 1f;
                if (timeSamples != null) {
                    sourcePort.TimeSamples = timeSamples.Value;
                }
                else {
                    sourcePort.TimeSamples = 0;
                }
                sourcePort.Play();

                onComplete?.Invoke();
                return LeanTweenTransitionDescription.COMPLETE;
            }

            
            // The fade-out does not call the caller's onComplete. Only the fade-in does.
            if (livePort) {
                fadeOutTween = LeanTween.value(gameObject, livePort.Volume, 0f, duration)
                    .setEase(fadeOutEase)
                    .setOnUpdate((float f) => {
                        livePort.Volume = f;
                    })
                    .setOnComplete(() => {
                        // Each tween clears only its own slot. Whichever of the two finishes
                        // second also clears runningTransition.
                        runningTransition.secondaryTween = null;

                        if (runningTransition.primaryTween == null) {
                            runningTransition = null;
                        }

                        //Do I need this? I need this.
                        livePort.Volume = 0f;
                        livePort.Stop();
                    });
            }

            // The target starts silent, and the fade-in below raises it from 0.
            sourcePort.Volume = 0f;
            if (timeSamples != null) {
                Debug.LogFormat("Assigning timeSamples: {0}", timeSamples.Value);
                sourcePort.TimeSamples = timeSamples.Value;
            }
            else {
                sourcePort.TimeSamples = 0;
            }

            // Since played starts as true, every re-Play in the update callback logs the warning.
            bool played = true;
            sourcePort.Play();
            fadeInTween = LeanTween.value(gameObject, 0f, 1f, duration)
                .setEase(fadeInEase)
                .setOnUpdate((float f) => {

                    //Safeguard: we could play too early and volume would be full!
                    if (sourcePort.IsPlaying == false) {
                        // On each update where the source is not playing, Play is called again
                        // before the volume is applied.
                        if (played) {
                            Debug.LogWarning("Multiple play on source: " + sourcePort.name);
                        }
                        played = true;
                        sourcePort.Play();
                    }
                    
                    sourcePort.Volume = f;
                })
                .setOnComplete(() => {
                    // The fade-in end is what completes the transition for the caller.
                    runningTransition.primaryTween = null;

                    if (runningTransition.secondaryTween == null) {
                        runningTransition = null;
                    }

                    //Do I need this? I need this.
                    sourcePort.Volume = 1f;
                    
                    onComplete?.Invoke();
                });
            
            // The primary tween is the fade-in. The secondary is the fade-out, which stays null
            // when nothing was live.
            runningTransition = new LeanTweenTransitionDescription(fadeInTween, fadeOutTween);
            
            return runningTransition;
        }

        /// <summary>
        /// Provides -1 if no live component, <see cref="AudioSourceProxyPort.TimeSamples"/> otherwise
        /// </summary>
        public virtual int CurrentSamplePosition {
            // Reads the position through the live source's port. The -1 sentinel means that no
            // source is playing.
            get {
                var active = LiveComponent;
                if (!active) {
                    return -1;
                }
                return active.GetComponent<AudioSourceProxyPort>().TimeSamples;
            }
        }

        /// <summary>
        /// Called at the start of every play and stop entry point, so a new request always
        /// supersedes the old fades.
        /// </summary>
        void CancelRunningTransition() {
            if (runningTransition != null) {
                CancelTransition(runningTransition);
            }
        }

        /// <summary>
        /// Ignores null or stale descriptions, so a caller holding an old handle cannot cancel a
        /// newer transition. The cast relies on runningTransition always being a
        /// LeanTweenTransitionDescription.
        /// </summary>
        public virtual void CancelTransition(ITransitionDescription desc) {
            if (desc == null) {
                return;
            }
            if (desc != runningTransition) {
                return;
            }
            
            var internalDescription = (LeanTweenTransitionDescription) desc;

            // The true argument asks LeanTween to run the tween's completion callback, so the
            // fade's end volume and Stop still apply when it is cancelled.
            if (internalDescription.primaryTween != null && LeanTween.isTweening(internalDescription.primaryTween.id)) {
                LeanTween.cancel(internalDescription.primaryTween.id, true);
            }

            if (internalDescription.secondaryTween != null && LeanTween.isTweening(internalDescription.secondaryTween.id)) {
                LeanTween.cancel(internalDescription.secondaryTween.id, true);
            }
            
            // Both slots and the field are cleared here too, in case a tween had already finished
            // and no callback ran.
            internalDescription.primaryTween = null;
            internalDescription.secondaryTween = null;

            runningTransition = null;
        }

        /// <summary>
        /// Skips scenes with an empty path. Only clips whose data is fully loaded are unloaded, and
        /// sources whose port sets PreventUnload are kept.
        /// </summary>
        private void SceneUnloaded(Scene scene) {
            if (!string.IsNullOrEmpty(scene.path) && this.unloadAudioOnSceneUnload) {
                Debug.LogWarning("Conductor: SceneUnloaded: " + scene.path);
                var sources = transform.GetComponentsInChildren<AudioSource>();
                foreach (var source in sources) {

                    var port = source.GetComponent<AudioSourceProxyPort>();
                    
                    if (source.clip && source.clip.loadState == AudioDataLoadState.Loaded) {

                        if (port && port.PreventUnload) {
                            continue;
                        }
                        
                        Debug.LogFormat("Unloading audio clip: " + source.clip.name);

                        source.clip.UnloadAudioData();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Find a <see cref="Conductor"></see> by name
    /// </summary>
    public class ConductorProxyPlug : MonoBehaviour
    {
        /// <summary>
        /// When non-empty, it replaces the GameObject name as the port to look up.
        /// </summary>
        [SerializeField] protected string nameOverride;

        public virtual string PortName {
            get {
                if (!string.IsNullOrEmpty(nameOverride)) {
                    return nameOverride;
                }
                return name;
            }
        }
        
        /// <summary>
        /// Cached once found. Unity's null test makes a destroyed port count as missing, which
        /// triggers a new lookup.
        /// </summary>
        ConductorProxyPort port;

        /// <summary>
        /// Lookups run in Awake, Start and every Update until a port is found, since the port may
        /// register later than this component.
        /// </summary>
        protected virtual void Awake() {
            Collect();
        }

        protected virtual void Start() {
            Collect();
        }

        protected virtual void Update() {
            Collect();
        }

        void Collect() {
            if (!port) {
                port = ConductorProxyPort.GetByName(PortName);
            }
        }

        public Conductor Conductor {
            get {
                // Returns null until a port has been found.
                if (port == null) {
                    return null;
                }

                return port.Conductor;
            }
        }
    }

    /// <summary>
    /// A port that other components may retrieve
    /// </summary>
    [RequireComponent(typeof(Conductor))]
    public class ConductorProxyPort : MonoBehaviour
    {
        /// <summary>
        /// When non-empty, it replaces the GameObject name as the registered port name.
        /// </summary>
        [SerializeField] protected string nameOverride;
        public virtual string PortName {
            get {
                if (!string.IsNullOrEmpty(nameOverride)) {
                    return nameOverride;
                }
                return name;
            }
        }

        Conductor conductor;
        string registeredName;

        /// <summary>
        /// Shared by all ports and looked up by ConductorProxyPlug through PortName.
        /// </summary>
        static Dictionary<string, ConductorProxyPort> mappings = new Dictionary<string, ConductorProxyPort>();

        /// <summary>
        /// Returns null when no port is registered under the name.
        /// </summary>
        public static ConductorProxyPort GetByName(string name) {
            ConductorProxyPort maybe = null;
            mappings.TryGetValue(name, out maybe);
            return maybe;
        }

        public virtual Conductor Conductor {
            get {
                return conductor;
            }
        }

        protected virtual void Awake() {
            // RequireComponent guarantees a Conductor on the same GameObject.
            conductor = GetComponent<Conductor>();
            // Duplicate port names throw here. OnDestroy removes the entry made here.
            mappings.Add(PortName, this);
            registeredName = PortName;
        }

        /// <summary>
        /// Removes only the entry this instance added in Awake.
        /// </summary>
        protected virtual void OnDestroy() {
            if (registeredName != null) {
                mappings.Remove(registeredName);
            }
        }
    }
}
