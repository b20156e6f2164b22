/*
 * Lists seven cursor kinds; Default comes first, so it is zero.
 */
namespace NorlaNia
{
    public enum CursorTypes
    {
        Default,
        Magnifier,
        Pen,
        Point,
        Talk,
        Walk,
        EndingFlashlight
    }
}
