namespace ZalnoFen.StateMachine.VN
{
    /// <summary>
    /// The state shown while game scenes load and unload.
    /// </summary>
    public interface IVNLoadingState : IAsyncState
    {
    }
}
