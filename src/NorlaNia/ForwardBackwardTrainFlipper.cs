/*
 * Drives a train Animator through the "DoTrain" bool and a "SpeedFactor" float whose sign gives
 * the direction. SetDoTrain loads a number of charges, and each charge primes a random countdown.
 * When the countdown ends the train runs until Update sees the animation pass the middle of a loop
 * and then enter the next whole loop, after which it stops and primes again. Plates can freeze,
 * reverse or speed up a running train. While DoingAliceSequence is set by RunAliceEatSequence, and
 * until ResetTrainFromEatSequence clears it, Update does nothing and the coroutines control the
 * Animator.
 */
using System.Collections;
using UnityEngine;

namespace NorlaNia {
public class ForwardBackwardTrainFlipper : MonoBehaviour {

    public const string DoTrainParam = "DoTrain";
    public const string NormalizedTimeParam = "normalizedTime";
    public const string SpeedFactorParam = "SpeedFactor";
    public const string CLIP_NAME = "Plates";

    /// <summary>
    /// The hashes are computed once, so calls to the Animator made every frame skip string hashing.
    /// </summary>
    public static readonly int DoTrainHash = Animator.StringToHash(DoTrainParam);
    public static readonly int NormalizedTimeHash = Animator.StringToHash(NormalizedTimeParam);
    public static readonly int SpeedFactorHash = Animator.StringToHash(SpeedFactorParam);

    [SerializeField]
    private AnimationClip forward;
    [SerializeField]
    private AnimationClip backward;
    [SerializeField]
    private Animator aliceAnimator;
    [SerializeField]
    private HangerManagement hangerManager;
    [SerializeField]
    PancakePlate[] plates;

    AudioSource audioSource;
    /// <summary>
    /// The component is looked up lazily. Unity's bool conversion treats a destroyed component as
    /// false, so it is fetched again in that case.
    /// </summary>
    private AudioSource AudioSource {
        get {
            if (!audioSource) {
                return audioSource = GetComponent<AudioSource>();
            }
            return audioSource;
        }
    }
    Animator animator;
    private Animator Animator {
        get {
            if (!animator) {
                return animator = GetComponent<Animator>();
            }
            return animator;
        }
    }

    bool doTrain = false;
    bool lockForwardMotion;
    int numCharges;
    float timeToTrain;
    /// <summary>
    /// Direction flag. ApplySpeed and the Speed setter keep the sign of SpeedFactor in line with
    /// it.
    /// </summary>
    bool m_forward = true;
    public bool DoingAliceSequence { get; private set; }
    /// <summary>
    /// primed means a countdown to the next pass is running. halfway means the current pass has
    /// reached mid-loop, and nTRound is the whole loop count recorded at that moment.
    /// </summary>
    bool primed;
    bool halfway;
    int nTRound;

    public void Update() {
        if (DoingAliceSequence) return;
        if (primed) {
            timeToTrain -= Time.deltaTime;
            if (timeToTrain <= 0) {
                primed = false;
                halfway = false;
                Animator.SetBool(DoTrainHash, true);
                AudioSource.Play();
                // With motion locked, a pass that would start going backwards is flipped to
                // forwards first.
                if (doTrain && lockForwardMotion && !m_forward) {
                    ReverseDirection();
                }
            }
        }
        if (!primed && doTrain) { // Train is passing
            var currentNormalizedTime = Animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
            if (!halfway) {
                // Checks whether the fractional part of the normalized time is within 0.1 of 0.5.
                // Example: 2.45 gives 0.45, and |0.45−0.5| = 0.05 < 0.1, so halfway becomes true
                // and nTRound is 2. A later value of 3.01 truncates to 3, which is not 2, and that
                // ends the pass.
                if (Mathf.Abs(Mathf.Abs(currentNormalizedTime - ((int)currentNormalizedTime)) - 0.5f) < 0.1f) {
                    halfway = true;
                    nTRound = (int)currentNormalizedTime;
                }
            } else {
                if (nTRound != (int)currentNormalizedTime) { // Animation is done. Re-prime
                    AudioSource.Stop();
                    Animator.SetBool(DoTrainHash, false);
                    maybePrime();
                }
            }
        }
    }

    /// <summary>
    /// Each pass uses one charge, and with none left the train stays idle. The delay is 2 plus a
    /// value from 2 to 5, so 4 to 7 seconds.
    /// </summary>
    private void maybePrime() {
        if (numCharges > 0) {
            numCharges--;
            timeToTrain = 2f + Random.Range(2f, 5f);
            primed = true;
        }
    }

    /// <summary>
    /// Replaces the charge count instead of adding to it. Turning the train off drops the animator
    /// bool and cancels any countdown.
    /// </summary>
    public void SetDoTrain(bool doTrain, bool lockForwardMotion, int numCharges) {
        this.doTrain = doTrain;
        this.lockForwardMotion = lockForwardMotion;
        this.numCharges = numCharges;
        if (doTrain) {
            maybePrime();
        } else {
            Animator.SetBool(DoTrainHash, false);
            primed = false;
        }
    }

    public IEnumerator RunAliceEatSequence() {
        m_forward = true;
        ApplySpeed();
        DoingAliceSequence = true;
        Animator.SetFloat(SpeedFactorHash, 1);
        Animator.SetBool(DoTrainHash, true);
        AudioSource.Play();
        // First waits for the "TrainLoop" state. Then it waits until the loop fraction falls to
        // 0.2 or below, which is a wrap into a new loop, and then until it reaches 0.2 again, so
        // the train halts just past 0.2 of a fresh loop.
        while (!Animator.GetCurrentAnimatorStateInfo(0).IsName("TrainLoop")) {
            yield return null;
        }
        // wait for the middle-ish
        while (Animator.GetCurrentAnimatorStateInfo(0).normalizedTime % 1.0f > 0.2f) {
            yield return null;
        }
        while (Animator.GetCurrentAnimatorStateInfo(0).normalizedTime % 1.0f < 0.20f) {
            yield return null;
        }
        AudioSource.Stop();
        // Speed 0 freezes the train in place before the "Eat" trigger fires.
        Animator.SetFloat(SpeedFactorHash, 0f);
        aliceAnimator.SetTrigger("Eat");
        // Wait to be eaten
        yield return new WaitForSeconds(0.25f);
        // Clear
        foreach (var plate in plates) {
            plate.ClearAll();
        }
        // Defeat
        hangerManager.Score = 0.25f;
    }

    public bool IsDoingAliceSequence() {
        return DoingAliceSequence;
    }

    /// <summary>
    /// Runs the animation at three times normal speed until the loop fraction reaches 0.99, or
    /// until the normalized time passes 1, which is checked after each frame. It then restores
    /// speed 1, drops DoTrain and clears DoingAliceSequence, which lets Update and
    /// WaitForTrainSequenceCompete continue.
    /// </summary>
    public IEnumerator ResetTrainFromEatSequence() {
        AudioSource.Play();
        Animator.SetFloat(SpeedFactorHash, 3f);
        while (Animator.GetCurrentAnimatorStateInfo(0).normalizedTime % 1.0f < 0.99) {
            yield return null;
            if (Animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1) {
                break;
            }
        }
        Animator.SetFloat(SpeedFactorHash, 1f);
        Animator.SetBool(DoTrainHash, false);
        DoingAliceSequence = false;
        AudioSource.Stop();
    }

    public IEnumerator WaitForTrainSequenceCompete() {
        while (DoingAliceSequence) {
            yield return null;
        }
    }

    /// <summary>
    /// Ignored unless train mode is on and direction is unlocked. trainEffect values other than the
    /// four handled leave the train unchanged.
    /// </summary>
    public void AlterMovementForPlate(PancakePlate p) {
        if (!doTrain || lockForwardMotion) return;
        switch (p.trainEffect) {
        case 0: // Freeze
            Animator.SetFloat(SpeedFactorHash, 0);
            break;
        case 1: // Go Forwards
            Go(true);
            break;
        case -1: // Go Backwards
            Go(false);
            break;
        case 2: // Speed up
            // The setter keeps the current direction, so this gives 1.5 going forward or −1.5
            // going backward.
            Speed = 1.5f;
            break;
        }
    }

    /// <summary>
    /// The getter returns only the magnitude, with the direction sign removed.
    /// </summary>
    private float Speed {
        get {
            return Mathf.Abs(Animator.GetFloat(SpeedFactorHash));
        }
        set {
            Animator.SetFloat(SpeedFactorHash, (m_forward ? 1 : -1) * value);
        }
    }

    public void Go(bool forward) {
        if (forward != m_forward) {
            ReverseDirection();
        }
    }

    public void ReverseDirection() {
        m_forward = !m_forward;
        ApplySpeed();
    }

    /// <summary>
    /// Fires "Enter", waits until the Animator is in "TrainHold", then yields one more frame.
    /// </summary>
    public IEnumerator WaitForEntrance() {
        Animator.SetTrigger("Enter");
        while (!Animator.GetCurrentAnimatorStateInfo(0).IsName("TrainHold")) {
            yield return null;
        }
        yield return null;
    }

    private void ApplySpeed() {
        // Keeps the current magnitude and sets its sign from m_forward. A frozen train at speed 0
        // therefore stays at 0 when reversed.
        Animator.SetFloat(SpeedFactorHash, (m_forward ? 1 : -1) * Mathf.Abs(Animator.GetFloat(SpeedFactorHash)));
    }
}
}
