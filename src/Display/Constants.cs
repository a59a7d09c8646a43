namespace GfxUI.Display
{
    public static class Constants
    {
        /// <summary>Display slots of a configuration.</summary>
        public const uint MAX_DISPLAYS = 3;
        /// <summary>Fewest displays of a multiple-display mode.</summary>
        public const uint MIN_MULTIPLE_DISP = 2;
    }
}
