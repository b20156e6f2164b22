using UnityEngine;

namespace ZalnoFen {

/// <summary>
/// The base for a yield instruction that can be terminated
/// using its <see cref="Terminate"/> method.
/// </summary>
public class TerminableYieldInstruction 
  : CustomYieldInstruction
  , ITerminatable  {
  
  /// <summary>
  /// A completed static terminable instruction.
  /// Use this if you need to yield return a terminable
  /// that should immediately complete.
  /// </summary>
  public static TerminableYieldInstruction Complete { get; private set; }
  /// <summary>
  /// Initialise the static complete instruction.
  /// </summary>
  static TerminableYieldInstruction() {
    // This shared instance never waits, and its Terminate does nothing. Any number of coroutines
    // can yield it as an already finished instruction, and MayTerminate on it is always false.
    Complete = new TerminableYieldInstruction();
  }

  /// <summary>
  /// Terminate this instruction.
  /// </summary>
  public virtual void Terminate() {
  }
  
  /// <summary>
  /// Control property denoting whether this instruction ever may
  /// terminate by a call to <see cref="Terminate"/>.
  /// If this property is ```true```, no guarantees are made to
  /// ever end as a result of a call to <see cref="Terminate"/>.
  /// </summary>
  public virtual bool MayTerminate { get { return keepWaiting; } }
  
  /// <summary>
  /// Control property denoting whether this coroutine should
  /// still be waiting.
  /// The property must (except for a termination) no longer return
  /// ```true``` after it first returns ```false```.
  /// </summary>
  public override bool keepWaiting { get { return false; } }

}

} // namespace ZalnoFen
