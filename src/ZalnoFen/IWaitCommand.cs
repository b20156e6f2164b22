namespace ZalnoFen
{
    /// <summary>
    /// A command that holds its block while it waits.
    /// </summary>
    public interface IWaitCommand
    {
        bool Waiting { get; }
    }
}
