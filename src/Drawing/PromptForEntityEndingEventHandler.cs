using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.DatabaseServices;

namespace PlaceBlockGroup.Drawing
{
    /// <summary>
    /// What an entity pick gave: the object, the text that names it, and whether it was made for
    /// temporary use and must be removed afterwards.
    /// </summary>
    public class SelectedEntity
    {
        public string Message { get; set; }

        public DBObject SelectedObject { get; set; }

        public bool Remove { get; set; }
    }

    public static class PromptForEntityEndingEventHandler
    {
        /// <summary>
        /// Prompts for an entity and opens it for read in the given transaction; null when the pick
        /// is cancelled. An alignment is named by its Name, anything else by its type.
        /// </summary>
        public static SelectedEntity GetEntity(Document doc, Transaction tr, string message)
        {
            PromptEntityResult result = doc.Editor.GetEntity("\n" + message);
            if (result.Status != PromptStatus.OK)
            {
                return null;
            }
            DBObject selected = tr.GetObject(result.ObjectId, OpenMode.ForRead);
            Alignment alignment = selected as Alignment;
            return new SelectedEntity
            {
                SelectedObject = selected,
                Message = alignment != null ? alignment.Name : selected.GetType().Name,
                Remove = false,
            };
        }
    }
}
