using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace ZalnoFen {

/// <summary>
/// A terminable yield instruction, which waits on a list
/// of other terminable yield instructions,
/// flagging as complete when all instructions have completed.
/// </summary>
public class CompositeTerminableInstruction : TerminableYieldInstruction {

    /// <summary>
    /// The instructions this instruction is waiting on.
    /// </summary>
    private TerminableYieldInstruction[]  waitingOn;

    /// <summary>
    /// Create an instance of the composite terminable instruction class.
    /// </summary>
    /// <param name="values">
    /// A list of terminable yield instructions to wait on.
    /// </param>
    public CompositeTerminableInstruction(IEnumerable<TerminableYieldInstruction> values) {
      // ToArray takes a snapshot, so later changes to the source sequence do not change what is
      // waited on.
      waitingOn = values.ToArray();
    }

    /// <summary>
    /// Create an instance of the composite termianble instruction class.
    /// </summary>
    /// <param name="values">
    /// A list of terminable yield instructions to wait on.
    /// </param>
    public CompositeTerminableInstruction(params TerminableYieldInstruction[] values) {
      // A params array is kept as passed. With no arguments it is empty, so the composite never
      // waits.
      waitingOn = values;
    }

    /// <summary>
    /// Terminate this instruction.
    /// </summary>
    public override void Terminate() {
      // Every child is told to terminate, including children that have already finished.
      for (int i = 0; i < waitingOn.Length; i++) {
        waitingOn[i].Terminate();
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
        bool r = false;
        // This is true if any child may still be cut short, and it stops at the first one. With no
        // children it is false.
        for (int i = 0; !r && i < waitingOn.Length; i++) {
          r = r || waitingOn[i].MayTerminate;
        }
        return r;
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
        bool r = false;
        // This waits while any child is still waiting, so the composite completes only once all
        // children have completed. An empty list completes at once.
        for (int i = 0; !r && i < waitingOn.Length; i++) {
          r = r || waitingOn[i].keepWaiting;
        }
        return r;
      }
    }

}

} // namespace ZalnoFen
