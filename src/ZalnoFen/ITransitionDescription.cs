namespace ZalnoFen
{
    /// <summary>
    /// A running visual or audio transition that callers poll for completion.
    /// </summary>
    public interface ITransitionDescription
    {
        bool IsComplete { get; }
    }
}
