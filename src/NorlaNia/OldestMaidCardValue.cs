namespace NorlaNia
{
    /// <summary>
    /// The Oldest Maid cards; each name is also the animator trigger that shows it.
    /// </summary>
    public enum OldestMaidCardValue
    {
        Brumation,
        Camouflage,
        Coldblood,
        Dinosaur,
        Hatchling,
        Infrasound,
        Keystone,
        Landlocked,
        Oldcrone,
        Opportunity,
        Packhunters,
        Waterlogged,
        Wrestle
    }

    /// <summary>
    /// The slots of the Oldest Maid spread.
    /// </summary>
    public enum OldestMaidCardPosition
    {
        Left,
        Middle,
        Right
    }
}
