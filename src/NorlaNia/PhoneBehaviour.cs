/*
 * Controls an animated phone panel. An animator bool "Open" moves it out of and back to a Wait
 * state, a CanvasGroup sets its opacity and input, and an audio source plays its cues. The
 * OpenAndShow methods start coroutines that wait for OpenAsync to finish the opening, activate the
 * texts object, then wait on a PhoneTextMessageState run. Visible is read from the animator, so
 * any layer 0 state other than Wait counts as visible. Awake sets Instance and caches the
 * animator, which Visible, Open, Close and OpenAsync all read.
 */
using System.Collections;
using NaughtyAttributes;
using ZalnoFen;
using UnityEngine;

namespace NorlaNia
{
  [RequireComponent(typeof(CanvasGroup))]
  public class PhoneBehaviour : MonoBehaviour
  {
    /// <summary>
    /// Open and OpenAsync set the parameter by hash, Close sets it by name; both refer to the same
    /// "Open" bool.
    /// </summary>
    private static readonly int WaitStateHash = Animator.StringToHash("Wait");
    private static readonly int OpenStateHash = Animator.StringToHash("Open");
    private static readonly int CloseStateHash = Animator.StringToHash("Close");

    private const string WaitStateName = "Wait";
    private const string OpenStateName = "Open";
    private const string CloseStateName = "Close";

    private static readonly int OpenParameterHash = Animator.StringToHash("Open");
    private const string OpenParameterName = "Open";

    private Animator animator;

    [SerializeField]
    protected PhoneTextMessageState texts;

    /// <summary>
    /// Latest normalized time sampled by OpenAsync, kept only so the inspector can show it.
    /// </summary>
    [ShowNonSerializedField]
    private float normalizedTime;

    [BoxGroup("Sounds")]
    [SerializeField]
    private AudioSource audioSource = null;

    [BoxGroup("Sounds")]
    [SerializeField]
    private AudioClip phoneOpenSFX = null;

    [BoxGroup("Sounds")]
    [SerializeField]
    private AudioClip vibrateSFX = null;

    private CanvasGroup canvasGroup;

    public static PhoneBehaviour Instance { get; private set; }

    public CanvasGroup CanvasGroup
    {
      get
      {
        if (!canvasGroup)
          return canvasGroup = GetComponent<CanvasGroup>();
        return canvasGroup;
      }
    }

    public bool Interactive
    {
      get { return CanvasGroup.interactable; }
    }

    public bool Visible
    {
      get { return !animator.GetCurrentAnimatorStateInfo(0).IsName(PhoneBehaviour.WaitStateName); }
    }



    public void CueVibrateSFX()
    {
      audioSource.PlayOneShot(vibrateSFX);
    }

    public void CueOpenSFX()
    {
      audioSource.PlayOneShot(phoneOpenSFX);
    }

    protected virtual void Awake()
    {
      Instance = this;
      animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Sets alpha at once, with no fade.
    /// </summary>
    public void SnapOpacity(float target, bool enableInteraction)
    {
      Debug.LogFormat("PhoneBehaviour:SnapOpacity({0},{1})", target, enableInteraction);
      CanvasGroup.alpha = target;
      SetInteraction(enableInteraction);
    }

    /// <summary>
    /// Interactable and blocksRaycasts change together, so a disabled phone neither takes input nor
    /// blocks clicks to UI behind it.
    /// </summary>
    public void SetInteraction(bool enableInteraction)
    {
      Debug.Log("Phone.SetInteraction " + enableInteraction);
      CanvasGroup.interactable = enableInteraction;
      CanvasGroup.blocksRaycasts = enableInteraction;
    }

    public void EnableInteraction()
    {
      SetInteraction(true);
    }

    public void DisableInteraction()
    {
      SetInteraction(false);
    }

    public void Open()
    {
      // Starts opening only from Wait; Close acts only while in the Open state, so calls in other
      // states do nothing.
      if (animator.GetCurrentAnimatorStateInfo(0).IsName(WaitStateName))
        animator.SetBool(PhoneBehaviour.OpenParameterHash, true);
    }

    /// <summary>
    /// Returns at once if already visible. Otherwise waits for the animator to leave Wait, then
    /// until the current state's normalized time reaches 1, the end of one play of the opening clip.
    /// </summary>
    public IEnumerator OpenAsync()
    {
      if (Visible) yield break;

      // The open bool is set before waiting; the first loop ends as soon as layer 0 leaves Wait.
      animator.SetBool(PhoneBehaviour.OpenParameterHash, true);
      while (!Visible)
        yield return null;
      normalizedTime = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
      // Normalized time passes 1 at the end of one play of a clip; for example 0.98 keeps waiting
      // and 1.02 stops.
      while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0)
      {
        normalizedTime = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
        // Unity treats a yielded value that is not a yield instruction, such as true, as a wait of
        // one frame.
        yield return true;
      }
    }

    public Coroutine OpenAndShowSpecial(string sceneName)
    {
      return StartCoroutine(OpenAndRunSpecial(sceneName));
    }

    public Coroutine OpenAndShowTerryText()
    {
      return StartCoroutine(OpenAndShowTerry());
    }

    public Coroutine OpenAndShowShyText(ShyTexterSequence sequence)
    {
      return StartCoroutine(OpenAndShowShyTexter(sequence));
    }

    public void Close()
    {
      if (animator.GetCurrentAnimatorStateInfo(0).IsName(PhoneBehaviour.OpenStateName))
        animator.SetBool(PhoneBehaviour.OpenParameterName, false);
    }

    private IEnumerator OpenAndShowTerry()
    {
      yield return StartCoroutine(OpenAsync());
      // The texts object is activated first, because Unity does not start coroutines on an
      // inactive GameObject.
      texts.gameObject.SetActive(true);
      yield return texts.RunTerryTexts();
    }

    private IEnumerator OpenAndShowShyTexter(ShyTexterSequence sequence)
    {
      yield return StartCoroutine(OpenAsync());
      texts.gameObject.SetActive(true);
      yield return texts.RunShyTexterSequence(sequence);
    }

    private IEnumerator OpenAndRunSpecial(string sceneName)
    {
      yield return StartCoroutine(OpenAsync());
      texts.gameObject.SetActive(true);
      yield return texts.RunSpecialTexts(sceneName);
    }

    /// <summary>
    /// NaughtyAttributes draws this as an inspector button that plays the Shoes sequence.
    /// </summary>
    [Button("Run Shoes")]
    private void DebugRunShoes()
    {
      OpenAndShowSpecial("Shoes");
    }
  }
}
