/*
 * Lists five scene kinds; Environment, valued zero, is the default.
 */
namespace NorlaNia
{
    public enum SceneType
    {
        Environment,
        Game,
        Intro,
        Ending,
        SubwayCar
    }
}
