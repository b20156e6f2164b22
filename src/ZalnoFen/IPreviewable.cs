namespace ZalnoFen
{
    /// <summary>
    /// A command that can be previewed.
    /// </summary>
    public interface IPreviewable
    {
    }
}
