using Autodesk.AutoCAD.ApplicationServices.Core;
using System;
using System.Windows;

namespace PlaceBlockGroup.Forms
{
    public static class FormUtility
    {
        /// <summary>
        /// Repeats the theme choice of FormLoader, but catches and logs errors so a failed theme
        /// switch cannot break the host's event handler.
        /// </summary>
        public static void SetTheme()
        {
            try
            {
                string theme = string.Empty;
                if (int.Parse(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("COLORTHEME").ToString()) == 0)
                {
                    theme = "ThemeDark.xaml";
                }
                else
                {
                    theme = "ThemeLight.xaml";
                }

                // Before the palette is first opened there is no form, and the change is skipped;
                // opening the palette applies the theme then.
                if (FormLoader.pbgForm != null)
                {
                    FormLoader.pbgForm.Resources.MergedDictionaries.Clear();
                    FormLoader.pbgForm.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/PlaceBlockGroupC3D;component/Forms/" + theme, UriKind.Absolute) });
                }
            }
            catch (System.Exception ex)
            {
                Program.LogEx(ex);
                Program.Log("PBG FormUtility - SetTheme: " + ex.Message);
            }
        }



    }
}
