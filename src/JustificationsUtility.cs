namespace PlaceBlockGroup
{

    /// <summary>
    /// Matching is case-insensitive and by substring, so a setting like "Upstream Cell" counts as
    /// upstream.
    /// </summary>
    public static class JustificationBlockType //This affects how the block is inserted relative to the civil 3d object
    {
        public static bool IsUpstreamBlock
        {
            get
            {
                // Both properties test the same setting, so a value holding both words makes both
                // true and one holding neither makes both false.
                return Properties.Settings.Default.userJustificationCell.ToLower().Contains("upstream");
            }
        }
        public static bool IsDownstreamBlock
        {
            get
            {
                return Properties.Settings.Default.userJustificationCell.ToLower().Contains("downstream");
            }
        }
    }
    /// <summary>
    /// Each read goes back to the saved user setting, so a change shows on the next access with no
    /// caching.
    /// </summary>
    public static class JustificationEdgeType //This affects how many stations to spacing is calculated on the civil 3d object
    {
        public static bool IsUpstreamEdge
        {
            get
            {
                return Properties.Settings.Default.userJustificationEdge.ToLower().Contains("upstream");
            }
        }
        public static bool IsOrigin
        {
            get
            {
                // A value naming "origin" alongside an edge word is reported as both; callers
                // decide which wins.
                return Properties.Settings.Default.userJustificationEdge.ToLower().Contains("origin");
            }
        }
        public static bool IsDownstreamEdge
        {
            get
            {
                return Properties.Settings.Default.userJustificationEdge.ToLower().Contains("downstream");
            }
        }
    }

}
