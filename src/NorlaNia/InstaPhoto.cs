namespace NorlaNia
{
    /// <summary>
    /// The Instagram game's photos, in the order of the sprites; None is no photo.
    /// </summary>
    public enum InstaPhoto
    {
        None = -1,
        Aiden,
        Beach,
        BugMeal,
        Concert,
        Graffiti,
        Halloween,
        Museum,
        NanaRues,
        Outfit1,
        Outfit2,
        Succulents
    }
}
