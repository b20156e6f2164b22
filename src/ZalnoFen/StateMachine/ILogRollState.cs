namespace ZalnoFen.StateMachine
{
    /// <summary>
    /// The dialogue history screen: finished lines are appended, or replace the last one.
    /// </summary>
    public interface ILogRollState : IAsyncState
    {
        void AppendToLog(string characterName, string content);
        void ReplaceLastLine(string characterName, string content);
        void Clear();
    }
}
