using PlaceBlockGroup.AECObjects;

namespace PlaceBlockGroup
{
    /// <summary>
    /// A cell: a pay item's block and the library drawing that holds it.
    /// </summary>
    public class Block
    {
        public PayItem payitem { get; set; }

        public string Name { get; set; }

        public string LibraryFilePath { get; set; }

        public string Description { get; set; }

        public string Id { get; set; }

        public string Level { get; set; }

        /// <summary>
        /// The combos' text, "Description (Id)"; the Id is read back out of the last parentheses.
        /// </summary>
        public string BlockDisplayMember => this.Description + " (" + this.Id + ")";
    }
}
