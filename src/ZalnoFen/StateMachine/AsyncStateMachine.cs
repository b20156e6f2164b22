/*
 * Fixes the generic async state machine to IAsyncState as its state type.
 */
namespace ZalnoFen.StateMachine
{
    public class AsyncStateMachine : AsyncStateMachine<IAsyncState>
    {
    }
}
