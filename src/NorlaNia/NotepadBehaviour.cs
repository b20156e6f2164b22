/*
 * Drives a notepad panel whose three option buttons and a next button each run a Fungus block once
 * the panel has hidden. RevealForCharacterKey stores a character key and five blocks, then sets
 * the animator's Visible bool. RunReveal positions the panel and picks checkmark sprites from
 * per-character flags kept in SaveDepot. Each click records its flag, then TryDismissAndRunBlock
 * clears the bool, waits for the Wait state and executes the block. Restore reopens with the
 * stored key and blocks, which stay set unless a dismiss clears data. Instance points at the most
 * recently enabled notepad.
 */
using System.Collections;
using ZalnoFen.Serialization;
using UnityEngine;
using UnityEngine.UI;

namespace NorlaNia {

  public class NotepadBehaviour : MonoBehaviour {

    /// <summary>
    /// RunReveal uses this anchored y until all three asked flags are true, and 0 once they are.
    /// </summary>
    private const float NextHiddenOffset = -282f;

    [SerializeField]
    private Sprite clearSprite = null;

    [SerializeField]
    private Sprite checkmarkSprite = null;

    [SerializeField]
    private Button whomButton = null;

    [SerializeField]
    private Button patButton = null;

    [SerializeField]
    private Button eventButton = null;

    [SerializeField]
    private Button nextButton = null;

    [SerializeField]
    private RectTransform backing = null;

    /// <summary>
    /// The three images and the animator are looked up lazily by the properties below and cached
    /// here.
    /// </summary>
    private Image whomImage;

    private Image patImage;

    private Image eventImage;

    private Animator animator;

    public static NotepadBehaviour Instance { get; private set; }

    /// <summary>
    /// Unity's bool test on a component is false when it is unset or destroyed, so in either case
    /// the lookup runs again.
    /// </summary>
    private Image WhomImage {
      get {
        if (!whomImage)
          return whomImage = whomButton.GetComponent<Image>();
        return whomImage;
      }
    }

    private Image PatImage {
      get {
        if (!patImage)
          return patImage = patButton.GetComponent<Image>();
        return patImage;
      }
    }

    private Image EventImage {
      get {
        if (!eventImage)
          return eventImage = eventButton.GetComponent<Image>();
        return eventImage;
      }
    }

    private Animator Animator {
      get {
        if (!animator)
          return animator = GetComponent<Animator>();
        return animator;
      }
    }

    /// <summary>
    /// This is the logical state, separate from the animator's "Visible" bool. It turns true at the
    /// start of a reveal and false only once a hide has reached Wait.
    /// </summary>
    public bool Visible { get; private set; }

    /// <summary>
    /// Prefix of the three saved flag keys; null or empty means Restore has nothing to reopen.
    /// </summary>
    public string CharKey { get; private set; }

    public Fungus.Block WhomBlock { get; private set; }

    public Fungus.Block PatBlock { get; private set; }

    public Fungus.Block EventBlock { get; private set; }

    public Fungus.Block NextBlock { get; private set; }

    public Fungus.Block CancelBlock { get; private set; }

    /// <summary>
    /// The flag is saved under the current CharKey before the hide starts, so the next reveal for
    /// this key shows the checkmark.
    /// </summary>
    public void WhomClicked() {
      WhomAsked = true;
      StartCoroutine(TryDismissAndRunBlock(WhomBlock, whomButton));
    }

    public void PatClicked() {
      PatAsked = true;
      StartCoroutine(TryDismissAndRunBlock(PatBlock, patButton));
    }

    public void EventClicked() {
      EventAsked = true;
      StartCoroutine(TryDismissAndRunBlock(EventBlock, eventButton));
    }

    /// <summary>
    /// Next and Cancel record no flag and so never change ShowNext.
    /// </summary>
    public void NextClicked() {
      StartCoroutine(TryDismissAndRunBlock(NextBlock, nextButton));
    }

    public void CancelClicked() {
      StartCoroutine(TryDismissAndRunBlock(CancelBlock, null));
    }

    /// <summary>
    /// The checks run on the coroutine's first step, inside StartCoroutine. Not visible throws; a
    /// null block only warns and still hides; a block without a flowchart throws.
    /// </summary>
    private IEnumerator TryDismissAndRunBlock(Fungus.Block block,
                                              Button markButton,
                                              bool clearData = false,
                                              bool animate = true) {
      if (!Visible)
        throw new System.InvalidOperationException("Cannot dismiss while not visible");
      if (!block) {
        Debug.LogWarning("No block specified during Notepad dismiss; assuming this is okay. It might not be.");
      } else if (!block.GetFlowchart()) {
        Debug.LogError("Block provided to Notepad dismiss, but no flowchart associated! This is very bad!");
        throw new System.ArgumentException();
      }
      // A second click while the hide already runs does nothing.
      if (!Animator.GetBool("Visible"))
        yield break;
      // Clearing the bool starts the hide transition. With animate the loop waits each frame until
      // layer 0 reaches Wait; without it the animator jumps there.
      Animator.SetBool("Visible", false);
      if (animate) {
        while (!Animator.GetCurrentAnimatorStateInfo(0).IsName("Wait"))
          yield return null;
      } else {
        Animator.Play("Wait", 0);
      }
      // Visible turns false only after the animation ends.
      Visible = false;
      // After clearing, CharKey is null, so Restore throws until the next reveal.
      if (clearData) {
        WhomBlock = null;
        PatBlock = null;
        EventBlock = null;
        NextBlock = null;
        CancelBlock = null;
        CharKey = null;
      }
      // Checked again because a null block is allowed; the block runs by name on its own
      // flowchart, after the hide.
      if (block && block.GetFlowchart())
        block.GetFlowchart().ExecuteBlock(block.BlockName);
    }

    /// <summary>
    /// Throws on an empty key or while already visible, then stores the key and blocks. The
    /// returned coroutine ends once layer 0 is in Hold.
    /// </summary>
    public Coroutine RevealForCharacterKey(string charKey,
                                           Fungus.Block whomBlock,
                                           Fungus.Block patBlock,
                                           Fungus.Block eventBlock,
                                           Fungus.Block nextBlock,
                                           Fungus.Block cancelBlock,
                                           bool animate = true) {
      if (string.IsNullOrEmpty(charKey))
        throw new System.ArgumentException("charKey");
      if (Visible)
        throw new System.InvalidOperationException("Double show request to NotepadBehaviour");
      CharKey = charKey;
      WhomBlock = whomBlock;
      PatBlock = patBlock;
      EventBlock = eventBlock;
      NextBlock = nextBlock;
      CancelBlock = cancelBlock;
      Visible = true;
      Animator.SetBool("Visible", true);
      if (!animate) {
        // Jumps straight to Hold, so the reveal animation is skipped.
        Animator.Play("Hold", 0);
        // Sets layout and checkmarks too, and finishes once Hold is played, so callers can
        // yield on the result either way.
        return StartCoroutine(RunReveal());
      } else {
        return StartCoroutine(RunReveal());
      }
    }

    IEnumerator NoOp() { yield break; }

    /// <summary>
    /// Sets layout and checkmarks for the current character, then waits for the Hold state.
    /// </summary>
    private IEnumerator RunReveal() {
      // Example: with Whom and Pat asked but not Event, ShowNext is false and y is -282; with all
      // three it is 0.
      GetComponent<RectTransform>().anchoredPosition =
        new Vector2(0, ShowNext ? 0 : NextHiddenOffset);
      WhomImage.sprite = WhomAsked ? checkmarkSprite : clearSprite;
      PatImage.sprite = PatAsked ? checkmarkSprite : clearSprite;
      EventImage.sprite = EventAsked ? checkmarkSprite : clearSprite;
      // With animate this waits through the reveal transition; after Play("Hold") it ends almost
      // at once.
      while (!Animator.GetCurrentAnimatorStateInfo(0).IsName("Hold"))
        yield return null;
    }

    /// <summary>
    /// Reopens with the key and blocks already stored and does not change them; throws when visible
    /// or when no key is stored.
    /// </summary>
    public Coroutine Restore(bool animate = true) {
      if (Visible)
        throw new System.InvalidOperationException("Double Restore request to NotepadBehaviour");
      if (string.IsNullOrEmpty(CharKey))
        throw new System.InvalidOperationException("NotepadBehaviour lacks restore data");
      Visible = true;
      Animator.SetBool("Visible", true);
      if (!animate) {
        Animator.Play("Hold", 0);
        return StartCoroutine(RunReveal());
      } else {
        return StartCoroutine(RunReveal());
      }
    }

    /// <summary>
    /// For a CharKey of "abc" this gives "abc_WhomAsked", so each character key has its own three
    /// flags.
    /// </summary>
    private string WhomAskedKey {
      get { return CharKey + "_WhomAsked"; }
    }

    private bool WhomAsked {
      // Reads false when nothing has been saved under the key.
      get { return SaveDepot.Instance.GetPersistent<bool>(WhomAskedKey, false); }
      set { SaveDepot.Instance.SetPersistent<bool>(WhomAskedKey, value); }
    }

    private string PatAskedKey {
      get { return CharKey + "_PatAsked"; }
    }

    private bool PatAsked {
      get { return SaveDepot.Instance.GetPersistent<bool>(PatAskedKey, false); }
      set { SaveDepot.Instance.SetPersistent<bool>(PatAskedKey, value); }
    }

    private string EventAskedKey {
      get { return CharKey + "_EventAsked"; }
    }

    private bool EventAsked {
      get { return SaveDepot.Instance.GetPersistent<bool>(EventAskedKey, false); }
      set { SaveDepot.Instance.SetPersistent<bool>(EventAskedKey, value); }
    }

    /// <summary>
    /// True only when all three questions have been asked for the current key.
    /// </summary>
    private bool ShowNext {
      get { return EventAsked && PatAsked && WhomAsked; }
    }

    private void OnEnable() {
      Instance = this;
    }

    /// <summary>
    /// Cleared only if still this, so disabling an older notepad never wipes a newer Instance.
    /// </summary>
    private void OnDisable() {
      if (Instance == this)
        Instance = null;
    }

  }

}
