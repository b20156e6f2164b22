using UnityEngine;

namespace ZalnoFen {
/// <summary>
/// Wraps a LeanTween LTDescr for waiting.
/// </summary>
public class LeanTweenYieldInstruction : TerminableYieldInstruction {

  /// <summary>
  /// The description to wait on.
  /// </summary>
  private LTDescr desc;
  /// <summary>
  /// Should we call the on complete callback (if any) upon termination?
  /// </summary>
  private bool callComplete;

  /// <summary>
  /// Initialise a yield instruction instance.
  /// </summary>
  /// <param name="desc">
  /// The tween description to wait on.
  /// </param>
  /// <param name="callCompleteOnTerminate">
  /// Value indicating whether upon termination, we
  /// should call the `onComplete` callback.
  /// </param>
  public LeanTweenYieldInstruction(LTDescr desc, bool callCompleteOnTerminate = true) {
    // Only a tween that is still running is kept. A null or already finished description leaves
    // desc null, so the instruction completes immediately and Terminate does nothing.
    if (desc != null && LeanTween.isTweening(desc.id)) {
      this.desc = desc;
    }
    this.callComplete = callCompleteOnTerminate;
  }

  /// <summary>
  /// Terminate this instruction.
  /// </summary>
  public override void Terminate() {
    if (desc != null) {
      // desc is cleared after cancelling, so a second Terminate call does not cancel the tween
      // again.
      desc.Cancel(callComplete);
      desc = null;
    }
  }
  
  /// <summary>
  /// Control property denoting whether this instruction ever may
  /// terminate by a call to <see cref="Terminate"/>.
  /// If this property is ```true```, no guarantees are made to
  /// ever end as a result of a call to <see cref="Terminate"/>.
  /// </summary>
  public override bool MayTerminate {
    get {
      // Only a tween that is still running can be cut short.
      return keepWaiting;
    }
  }
  
  /// <summary>
  /// Control property denoting whether this coroutine should
  /// still be waiting.
  /// The property must (except for a termination) no longer return
  /// ```true``` after it first returns ```false```.
  /// </summary>
  public override bool keepWaiting {
    get {
      if (desc == null) { return false; }
      var still = LeanTween.isTweening(desc.id);
      // Dropping the reference keeps keepWaiting false from then on, as the base contract
      // requires. It also stops a later Terminate from touching the finished tween.
      if (!still) { desc = null; }
      return still;
    }
  }

}

} // namespace ZalnoFen
