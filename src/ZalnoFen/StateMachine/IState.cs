namespace ZalnoFen.StateMachine
{
    /// <summary>
    /// A state that enters and exits at once, with no user-facing lifetime.
    /// </summary>
    public interface IState
    {
        void Enter(IState previousState);
        void Exit(IState newState);
    }
}
