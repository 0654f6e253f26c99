using PlaceBlockGroup.AECObjects;

namespace PlaceBlockGroup
{
    /// <summary>
    /// The pay items chosen for the upstream, center and downstream cells.
    /// </summary>
    public static class PayItemUtility
    {
        public static PayItem UpstreamPayItem { get; set; }

        public static PayItem CenterPayItem { get; set; }

        public static PayItem DownstreamPayItem { get; set; }
    }
}
