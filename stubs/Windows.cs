// Stand-in for AutoCAD's Autodesk.AutoCAD.Windows and Autodesk.AutoCAD.Runtime: a palette set is a
// Windows Forms form; only the members PlaceBlockGroupC3D calls.
using System;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.Windows
{
    [Flags]
    public enum PaletteSetStyles
    {
        ShowPropertiesMenu = 2,
        ShowAutoHideButton = 4,
        ShowCloseButton = 8,
        NameEditable = 16
    }

    public class PaletteSet : Form
    {
        public PaletteSet(string name)
        {
            this.Text = name;
        }

        public PaletteSetStyles Style { get; set; }

        public void Add(string name, Control control)
        {
            control.Name = name;
            this.Controls.Add(control);
        }
    }
}

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>
    /// Marks a static method as the command of that name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName)
        {
            this.GlobalName = globalName;
        }

        public string GlobalName { get; }
    }
}
