namespace NorlaNia
{
    /// <summary>
    /// The shy texter's conversations; saved by number.
    /// </summary>
    public enum ShyTexterSequence
    {
        NONE,
        ArcadeFirstTime,
        FourPuzzlePieces,
        NoNanaRue,
        PostNanaRue,
        FirstVisitBarExt,
        CheckOutThatPuzzle
    }
}
