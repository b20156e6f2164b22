namespace ZalnoFen
{
    /// <summary>
    /// A behaviour that can save and restore its state.
    /// </summary>
    public interface IStashable
    {
    }
}
