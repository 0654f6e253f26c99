using PlaceBlockGroup.AECObjects;
using PlaceBlockGroup.Properties;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;

namespace PlaceBlockGroup
{
    /// <summary>
    /// Browses the pay-item database: its categories, and the pay items of the chosen one. OK
    /// closes with that category's blocks and the chosen block; Cancel closes with neither.
    /// </summary>
    public partial class PlaceBlockGroupPayItemDatabaseWindow : Window
    {
        public PlaceBlockGroupPayItemDatabaseWindow()
        {
            InitializeComponent();
            using (TextReader reader = new StreamReader(Settings.Default.userPayItemDatabaseLocation))
            {
                XmlSerializer sz = new XmlSerializer(typeof(PayitemDatabase));
                this.TreeCategories.ItemsSource = ((PayitemDatabase)sz.Deserialize(reader)).Categories;
            }
        }

        /// <summary>
        /// The blocks of the chosen category's pay items.
        /// </summary>
        public List<Block> BlockCollection { get; private set; } = new List<Block>();

        public Block SelectedBlock { get; private set; }

        private void TreeCategories_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            Category category = e.NewValue as Category;
            this.BlockCollection = category == null ? new List<Block>() : category.PayItems.Select(PlaceBlockGroupForm.BuildPIBlock).ToList();
            this.ListPayItems.ItemsSource = this.BlockCollection;
        }

        /// <summary>
        /// OK closes the window only once a pay item is chosen.
        /// </summary>
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            this.SelectedBlock = this.ListPayItems.SelectedItem as Block;
            if (this.SelectedBlock == null)
            {
                return;
            }
            this.DialogResult = true;
        }
    }
}
