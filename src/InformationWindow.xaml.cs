using System;
using System.Windows;

namespace PlaceBlockGroup
{
    /// <summary>
    /// Shows the tool's name and version; Close closes it.
    /// </summary>
    public partial class InformationWindow : Window
    {
        public InformationWindow()
        {
            InitializeComponent();
            Version version = typeof(InformationWindow).Assembly.GetName().Version;
            this.TextVersion.Text = string.Format("Version {0:00}.{1:00}.{2:00}.{3:00}", version.Major, version.Minor, version.Build, version.Revision);
        }
    }
}
