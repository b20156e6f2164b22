namespace NorlaNia
{
    /// <summary>
    /// The knife game's four slots; the first letter of the name picks the slot.
    /// </summary>
    public enum KnifeGameSlot
    {
        NONE,
        A,
        B,
        C,
        D
    }
}
