/*
 * Lists round indicator phases; None is zero, the default value.
 */
namespace NorlaNia
{
    public enum RoundIndicatorPhase
    {
        None,
        GetReady,
        RoundOne,
        RoundTwo,
        RoundThree,
        MartyTime
    }
}
