namespace NorlaNia
{
    /// <summary>
    /// The family members whose portraits can be collected; the names are save keys. NONE is the
    /// only value that is not a character.
    /// </summary>
    public enum CollectibleCharacter
    {
        NONE,
        Maria,
        Clancy,
        Pat,
        TheKnife,
        OlderMaid
    }
}
