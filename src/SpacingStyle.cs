namespace PlaceBlockGroup
{
    /// <summary>
    /// The chosen spacing style, read from the saved user setting on each access; Increment is the
    /// style when none of these holds.
    /// </summary>
    public static class SpacingStyle
    {
        public static bool IsOnce => Properties.Settings.Default.userSpacingStyle.ToLower().Contains("once");

        public static bool IsEven => Properties.Settings.Default.userSpacingStyle.ToLower().Contains("even");

        public static bool IsMaxSpacing => Properties.Settings.Default.userSpacingStyle.ToLower().Contains("max spacing");

        public static bool IsEndPoints => Properties.Settings.Default.userSpacingStyle.ToLower().Contains("end points");

        public static bool IsVertex => Properties.Settings.Default.userSpacingStyle.ToLower().Contains("vertex");
    }
}
