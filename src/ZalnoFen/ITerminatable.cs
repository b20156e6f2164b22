namespace ZalnoFen
{
    /// <summary>
    /// Something running that a click may cut short.
    /// </summary>
    public interface ITerminatable
    {
        bool MayTerminate { get; }
        void Terminate();
    }
}
