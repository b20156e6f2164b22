/*
 * Three enums share one numbering: ShoesContents lists all a drawer can hold, and the shoe and
 * scare enums each take a part of it with the same values, so a cast between them keeps the name.
 */
namespace NorlaNia
{
    /// <summary>
    /// What a drawer holds; the names are the drawer's child objects.
    /// </summary>
    public enum ShoesContents
    {
        /// <summary>
        /// Zero, so an unset value means nothing chosen, unlike Empty.
        /// </summary>
        UNASSIGNED,
        Empty,
        FLOPS,
        SHOE,
        SNEAKER,
        Blood,
        Bugs,
        Candle,
        Cheshire,
        DarkVortex,
        Doll,
        Eyeball,
        GameBoy,
        GhostHands,
        GrossStuff,
        Mirror,
        OldHand,
        OuijaGhost,
        Skull,
        Stairs
    }

    public enum ShoesShoeType
    {
        /// <summary>
        /// Copied values, so (ShoesContents)ShoesShoeType.SHOE is ShoesContents.SHOE, value 3.
        /// </summary>
        FLOPS = ShoesContents.FLOPS,
        SHOE = ShoesContents.SHOE,
        SNEAKER = ShoesContents.SNEAKER
    }

    public enum ShoesScareType
    {
        /// <summary>
        /// Blood is 5 here as there; values 0 to 4 have no name in this enum.
        /// </summary>
        Blood = ShoesContents.Blood,
        Bugs = ShoesContents.Bugs,
        Candle = ShoesContents.Candle,
        Cheshire = ShoesContents.Cheshire,
        DarkVortex = ShoesContents.DarkVortex,
        Doll = ShoesContents.Doll,
        Eyeball = ShoesContents.Eyeball,
        GameBoy = ShoesContents.GameBoy,
        GhostHands = ShoesContents.GhostHands,
        GrossStuff = ShoesContents.GrossStuff,
        Mirror = ShoesContents.Mirror,
        OldHand = ShoesContents.OldHand,
        OuijaGhost = ShoesContents.OuijaGhost,
        Skull = ShoesContents.Skull,
        Stairs = ShoesContents.Stairs
    }
}
