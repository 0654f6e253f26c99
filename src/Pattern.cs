using System.IO;
using System.Xml.Serialization;

namespace PlaceBlockGroup
{
    /// <summary>
    /// A cell group saved to and loaded from a pattern file (XML).
    /// </summary>
    public class Pattern
    {
        /// <summary>
        /// Label and pattern alternate, split by '|'; the XML entry comes first, so both dialogs
        /// start on it.
        /// </summary>
        private const string FileFilter = "Pattern file (*.xml)|*.xml|All files (*.*)|*.*";

        public bool UpstreamChecked { get; set; }

        public Block UpstreamBlock { get; set; }

        public double UpstreamOffset { get; set; }

        public double UpstreamSpacing { get; set; }

        public string UpstreamPlacement { get; set; }

        public Block CenterBlock { get; set; }

        public double CenterOffset { get; set; }

        public bool DownstreamChecked { get; set; }

        public Block DownstreamBlock { get; set; }

        public double DownstreamOffset { get; set; }

        public double DownstreamSpacing { get; set; }

        public string DownstreamPlacement { get; set; }

        /// <summary>
        /// Asks for a pattern file and reads it; null on cancel.
        /// </summary>
        public static Pattern Open()
        {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Filter = FileFilter;
            dialog.Multiselect = false;
            dialog.Title = "Load Cell Group pattern";

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return Open(dialog.FileName);
            }
            return null;
        }

        /// <summary>
        /// A missing file or malformed XML throws to the caller; unlike the parameterless Open,
        /// this overload never returns null.
        /// </summary>
        public static Pattern Open(string fileName)
        {
            using (TextReader reader = new StreamReader(fileName))
            {
                // An element absent from the file leaves its property at the default, so a side
                // saved without a block reads back null.
                return (Pattern)new XmlSerializer(typeof(Pattern)).Deserialize(reader);
            }
        }

        /// <summary>
        /// Asks for a file and writes the pattern there; nothing on cancel.
        /// </summary>
        public void Save()
        {
            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.Filter = FileFilter;
            dialog.Title = "Save Cell Group as pattern";

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.Save(dialog.FileName);
            }
        }

        public void Save(string fileName)
        {
            // StreamWriter replaces an existing file; the using block closes it even when
            // Serialize throws, which can leave the file partly written.
            using (TextWriter writer = new StreamWriter(fileName))
            {
                new XmlSerializer(typeof(Pattern)).Serialize(writer, this);
            }
        }
    }
}
