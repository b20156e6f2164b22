namespace NorlaNia
{
    public static class ScenePathing
    {
        /// <summary>
        /// The save description written when a playthrough ends.
        /// </summary>
        public const string GAMEOVER_PATH = "GameOver";
    }
}
