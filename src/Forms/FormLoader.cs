using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Windows;
using PlaceBlockGroup.ITF;
using System;
using System.Windows;
using System.Windows.Forms.Integration;

namespace PlaceBlockGroup.Forms
{
    public static class FormLoader
    {
        #region - PaletteSet -
        public static PaletteSet paletteset;
        public static PlaceBlockGroupForm pbgForm;
        public static ElementHost mainHost = null;
        public static void MainUserForm()
        {
            // The palette is built once per session; later calls just reshow it and reapply the
            // current theme.
            if (paletteset != null)
            {
                paletteset.Visible = true;
                SetThemes(pbgForm);
                return;
            }

            using (Active.Document.LockDocument())
            {
                using (Transaction tx = Active.Database.TransactionManager.StartTransaction())
                {
                    paletteset = new PaletteSet("Place Block Group - 01.00.00.07");
                    paletteset.Style = PaletteSetStyles.ShowPropertiesMenu | PaletteSetStyles.ShowAutoHideButton | PaletteSetStyles.ShowCloseButton | PaletteSetStyles.NameEditable;

                    #region - needed to add for application to call color setup method when windows theme is changed -
                    // Unhooking first stops a second subscription, which would run the theme
                    // update twice per change.
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.SystemVariableChanged -= new SystemVariableChangedEventHandler(SysVarChanged);
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.SystemVariableChanged += new SystemVariableChangedEventHandler(SysVarChanged);
                    #endregion
                    pbgForm = new PlaceBlockGroupForm(); //Child Form
                    mainHost = new ElementHost();
                    mainHost.AutoSize = true;
                    mainHost.Dock = System.Windows.Forms.DockStyle.Fill;
                    mainHost.Child = pbgForm;

                    // The WPF form goes inside an ElementHost because the palette set hosts
                    // Windows Forms controls.
                    paletteset.Add("PBG", mainHost);

                    paletteset.Visible = true;
                    SetThemes(pbgForm);
                    Program.Log("PELTELIN C3D Place Block Group LOADED");
                    tx.Commit();
                }
            }
        }
        private static void SysVarChanged(object sender, SystemVariableChangedEventArgs e)
        {
            try
            {
                // Only COLORTHEME changes restyle the form; all other system variables are
                // ignored.
                if (e.Name == "COLORTHEME")
                {
                    if (e.Changed == true)
                    {
                        FormUtility.SetTheme();
                    }
                }
            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
                Program.Log("PeltelinSignsInitialize - SysVarChanged: " + ex.Message);
            }
        }

        public static string theme
        {
            get
            {
                // COLORTHEME 0 maps to the dark theme and any other value to light; a non-numeric
                // value makes int.Parse throw.
                if (int.Parse(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("COLORTHEME").ToString()) == 0)
                {
                    return "ThemeDark.xaml";
                }
                else
                {
                    return "ThemeLight.xaml";
                }
            }
        }
        public static void SetThemes(PlaceBlockGroupForm uc)
        {
            if (uc == null)
            { return; }
            // The old dictionary is cleared first so dark and light resources never sit merged
            // together.
            uc.Resources.MergedDictionaries.Clear();
            // The pack URI requires both theme files to be compiled as resources in the
            // PlaceBlockGroupC3D assembly under Forms.
            uc.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/PlaceBlockGroupC3D;component/Forms/" + theme, UriKind.Absolute) });
        }
        #endregion
    }
}
