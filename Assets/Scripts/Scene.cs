namespace Assets.Scripts
{
    /// <summary>
    /// Indices of the scenes registered by GameApplication.
    /// </summary>
    public static class Scene
    {
        public const int Intro = 1;
        public const int Mode = 2;
        public const int Levels = 3;
        public const int Level = 5;

        /// <summary>
        /// Aliases share indices, so Scene.Game equals Scene.Level and Scene.Survival equals
        /// Scene.Mode.
        /// </summary>
        public const int Game = Level;
        public const int SceneSelect = Levels;
        public const int Survival = Mode;
    }
}
