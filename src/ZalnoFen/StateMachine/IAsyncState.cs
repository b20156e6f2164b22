using System.Collections;

namespace ZalnoFen.StateMachine
{
    /// <summary>
    /// A state whose Enter and Exit take time; the state machine runs both as coroutines.
    /// </summary>
    public interface IAsyncState
    {
        IEnumerator Enter(IAsyncState previousState);
        IEnumerator Exit(IAsyncState nextState);
    }
}
