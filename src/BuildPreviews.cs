using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace PlaceBlockGroup
{
    /// <summary>
    /// Builds a preview bitmap for one named block held in a library drawing file.
    /// </summary>
    public class BuildPreviews
    {
        private string BlockLibrary { get; set; }
        private string BlockName { get; set; }
        private int PreviewHeight { get; set; }
        private int PreviewWidth { get; set; }
        private string Field { get; set; }

        public BuildPreviews(string BlockLibrary, string BlockName, string Field)
        {
            this.BlockLibrary = BlockLibrary;
            this.BlockName = BlockName;
            this.Field = Field;
            // Kept at 600 by 600 here; BuildPreview never reads these sizes, so the image keeps
            // the size of the block's own preview icon.
            PreviewHeight = 600;
            PreviewWidth = 600;
        }
        public BitmapImage ConvertImage2BitmapImage(System.Drawing.Image img)
        {
            using (var ms = new MemoryStream())
            {
                // The image is written as BMP into memory so WPF can decode it from a stream.
                img.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                ms.Position = 0;
                var image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = ms;
                // OnLoad decodes the whole stream during EndInit, so the image stays valid after
                // the using block disposes the stream.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                return image;
            }
        }
        /// <summary>
        /// BuildPreview: this creates a bitmapimage from a block definition.
        /// If the block has a preview then the preview is converted to a bitmapimage and returned.
        /// </summary>
        /// <returns></returns>
        public BitmapImage BuildPreview()
        {
            // Any missing name, empty path or absent file yields null rather than an exception, so
            // callers must handle a null preview.
            if (string.IsNullOrEmpty(BlockName))
            {
                return null;
            }
            if (string.IsNullOrEmpty(BlockLibrary))
            {
                return null;
            }
            if (!File.Exists(BlockLibrary))
            {
                return null;
            }

            // The side database is not tied to a document and is opened read only with shared read
            // access, so the library file stays usable by others.
            using (Autodesk.AutoCAD.DatabaseServices.Database db = new Autodesk.AutoCAD.DatabaseServices.Database(false, true))
            {
                db.ReadDwgFile(BlockLibrary, FileShare.Read, true, "");

                using (var TR = db.TransactionManager.StartTransaction())
                {
                    try
                    {
                        Autodesk.AutoCAD.DatabaseServices.BlockTable BT = TR.GetObject(db.BlockTableId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.BlockTable;
                        // A library without the block returns null, just as a failed read does once
                        // the exception is logged.
                        if (BT.Has(BlockName))
                        {
                            using (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord btr = TR.GetObject(BT[BlockName], Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)
                            {
                                return ConvertImage2BitmapImage( btr.PreviewIcon);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Program.LogEx(ex);
                    }
                }
            }
            return null;
        }
    }
}
