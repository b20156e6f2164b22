namespace ZalnoFen.StateMachine.VN
{
    /// <summary>
    /// The state that runs the loaded game scene.
    /// </summary>
    public interface IVNGameState : IAsyncState
    {
        void TransitionInto();
    }
}
