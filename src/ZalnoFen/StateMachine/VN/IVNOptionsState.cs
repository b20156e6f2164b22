namespace ZalnoFen.StateMachine.VN
{
    /// <summary>
    /// The options screen.
    /// </summary>
    public interface IVNOptionsState : IAsyncState
    {
    }
}
