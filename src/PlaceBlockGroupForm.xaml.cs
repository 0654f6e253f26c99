/*
 * A WPF control lets the user choose upstream, center and downstream blocks from a pay item
 * database, preview them, save or load that choice as a pattern, and place the blocks along a
 * curve or alignment picked in the drawing. The constructor loads the pay item and merge databases
 * from XML and flattens the pay item categories into masterListOfCategories. It then fills the
 * three block collections from values kept in Settings.Default. Most handlers write the user's
 * choices to Settings.Default, publish the matching pay item through PayItemUtility and refresh
 * the preview images. AddBlocksToDrawing needs a curve chosen first through
 * ButtonSelectEntityDWG_Click; it then asks for a side point, picks offset curves and hands
 * everything to Drawing.Draw.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Microsoft.Win32;
using PlaceBlockGroup.AECObjects;
using PlaceBlockGroup.Drawing;
using PlaceBlockGroup.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace PlaceBlockGroup
{
    /// <summary>
    /// Interaction logic for PlaceBlockGroupForm.xaml
    /// </summary>
    public partial class PlaceBlockGroupForm : UserControl, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Becomes true only at the end of a constructor run that loaded pid and threw nothing. The
        /// three cell LostFocus handlers return early while it is false, so nothing they do during
        /// construction, or after a failed load, writes settings.
        /// </summary>
        private bool isinitialized;
        /// <summary>
        /// Pay item database deserialized from XML by SetActivePID. It is null when no file was
        /// found or chosen; the constructor then stops early, and OpenPID and the Fill methods do
        /// nothing.
        /// </summary>
        private PayitemDatabase pid;
        /// <summary>
        /// Alignment returned by BlockGroupUtility.PromptUserForEntity for the last selection.
        /// FormatPointFieldContent formats stations when it is set and raw coordinates when it is
        /// null, and CleanUpCurveEntity resets it.
        /// </summary>
        private Alignment selAlignment;

        private ObservableCollection<string> justificationCellItems;

        private ObservableCollection<string> justificationEdgeItems;

        /// <summary>
        /// Items shown in the upstream combo. The Fill, Browse and pattern-load handlers clear and
        /// refill it, and AddBlocksToDrawing passes it to Drawing.Draw together with the center and
        /// downstream collections.
        /// </summary>
        private ObservableCollection<Block> upstreamBlockCollection;

        private ObservableCollection<Block> centerBlockCollection;

        private ObservableCollection<Block> downstreamBlockCollection;

        private ObservableCollection<string> spacingStyleItems;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Curve picked by ButtonSelectEntityDWG_Click. AddBlocksToDrawing and the begin and end
        /// point buttons do nothing without it. CleanUpCurveEntity unhighlights, disposes and
        /// clears it after each placement and before each reselection.
        /// </summary>
        private Curve curveEntity { get; set; }
        /// <summary>
        /// Raw cursor point from the last side pick in AddBlocksToDrawing. DetermineOffsetToUse
        /// measures both offset curves against it, so it must be set before that call.
        /// </summary>
        private Point3d lastCursorPoint { get; set; }

        /// <summary>
        /// Gets or sets the justification cell items.
        /// </summary>
        /// <value>
        /// The justification cell items.
        /// </value>
        public ObservableCollection<string> JustificationCellItems
        {
            get => justificationCellItems;
            set
            {
                // Setters raise PropertyChanged so bound combos follow a replaced collection; the
                // constructor creates the collections through these properties.
                justificationCellItems = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the justification edge items.
        /// </summary>
        /// <value>
        /// The justification edge items.
        /// </value>
        public ObservableCollection<string> JustificationEdgeItems
        {
            get => justificationEdgeItems;
            set
            {
                justificationEdgeItems = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the up stream block collection.
        /// </summary>
        /// <value>
        /// The up stream block collection.
        /// </value>
        public ObservableCollection<Block> UpStreamBlockCollection
        {
            get => upstreamBlockCollection;
            set
            {
                upstreamBlockCollection = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the center block collection.
        /// </summary>
        /// <value>
        /// The center block collection.
        /// </value>
        public ObservableCollection<Block> CenterBlockCollection
        {
            get => centerBlockCollection;
            set
            {
                centerBlockCollection = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the down stream block collection.
        /// </summary>
        /// <value>
        /// The down stream block collection.
        /// </value>
        public ObservableCollection<Block> DownStreamBlockCollection
        {
            get => downstreamBlockCollection;
            set
            {
                downstreamBlockCollection = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the spacing style items displayed in the combo box.
        /// </summary>
        /// <value>
        /// The spacing style items.
        /// </value>
        public ObservableCollection<string> SpacingStyleItems
        {
            get => spacingStyleItems;
            set
            {
                spacingStyleItems = value;
                NotifyPropertyChanged();
            }
        }

        #endregion Properties

        #region EnumerationSpacingStyleName

        /// <summary>
        /// The ordinals mirror the order of the six items UpdateSpacingStyle adds, Increment as 0
        /// through Each Vertex as 5. EnableControlsBySpacingStyle compares the combo's
        /// SelectedIndex with these ordinals, so reordering either the enum or the list changes
        /// which controls get enabled.
        /// </summary>
        private enum SpacingStyleName
        {
            INCREMENT,
            ONCE,
            EVEN,
            MAXSPACING,
            ENDPOINTS,
            VERTICES
        }

        #endregion EnumerationSpacingStyleName

        /// <summary>
        /// Holds every category of pid in depth-first order, each parent before its children, and
        /// is built once by GetCategories. All category lookups search this flat list rather than
        /// the tree.
        /// </summary>
        private List<Category> masterListOfCategories = new List<Category>();

        #region CTOR

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaceBlockGroupForm"/> class.
        /// </summary>
        public PlaceBlockGroupForm()
        {
            try
            {
                this.isinitialized = false;

                // InitializeComponent must run before any named control is used; the next lines
                // show the C3D location expander and collapse the ORD one.
                InitializeComponent();

                this.ExpanderLocationORD.Visibility = Visibility.Collapsed;
                this.ExpanderLocationC3D.Visibility = Visibility.Visible;

                // Using the control itself as DataContext lets the XAML bind directly to the
                // collection properties declared above.
                this.DataContext = this;

                // controls
                this.JustificationCellItems = new ObservableCollection<string>();
                // The collections are created before the databases load because the Fill and
                // Update methods clear and add to them and would fail on null.
                this.SpacingStyleItems = new ObservableCollection<string>();
                this.UpStreamBlockCollection = new ObservableCollection<Block>();
                this.CenterBlockCollection = new ObservableCollection<Block>();
                this.DownStreamBlockCollection = new ObservableCollection<Block>();

                // The pay item database loads first and the merge database loads next either way.
                // If pid is still null the constructor returns with isinitialized false and every
                // combo empty.
                this.InitializePayItemDatabase();
                this.InitializeAECMergeDatabase();

                if (this.pid == null)
                {
                    return;
                }

                // Categories must be flattened before the Fill calls, since each Fill searches
                // masterListOfCategories for the category of the cell saved in Settings.
                this.GetCategories(this.pid.Categories);
                this.FillUpstreamCellCombo();
                this.FillCenterCellCombo();
                this.FillDownstreamCellCombo();
                // The spacing and justification lists are built from the current IsChecked state
                // of the upstream and downstream check boxes.
                this.UpdateSpacingStyle();
                this.UpdateJustificationCellItems();
                // The edge collection is created here, later than the others and just before
                // UpdateJustificationEdgeItems clears and fills it.
                this.JustificationEdgeItems = new ObservableCollection<string>();
                this.UpdateJustificationEdgeItems();

                this.UpdateBufferDistancesIsEnabled();

                this.PopulateActiveCenterCellImage();

                // A disabled side cell gets no preview and no combo selection. An enabled one gets
                // its preview and pay item from the saved library, cell and field settings.
                if (!Settings.Default.userEnableUpstreamCell)
                {
                    this.UpstreamImage.Source = null;
                    this.DropDownUpstreamCell.SelectedIndex = -1;
                }
                else
                {
                    this.PopulateActiveUpStreamCellImage();
                }

                if (!Settings.Default.userEnableDownstreamCell)
                {
                    this.DownstreamImage.Source = null;
                    this.DropDownDownstreamCell.SelectedIndex = -1;
                }
                else
                {
                    this.PopulateActiveDownStreamCellImage();
                }

                this.isinitialized = true;
            }
            catch (Exception fatalex)
            {
                // Any exception from loading or filling is logged and swallowed. The control is
                // then left partly filled with isinitialized false.
                Program.LogEx(fatalex);
            }
        }

        #endregion CTOR

        #region Active Cell Image Populates

        /// <summary>
        /// Rebuilds the upstream preview from the saved library, cell and field, then records the
        /// matching pay item in PayItemUtility.UpstreamPayItem. The preview is built before the
        /// control null check. The pay item is left unchanged when no category holds a pay item
        /// with the saved cell name and number.
        /// </summary>
        private void PopulateActiveUpStreamCellImage()
        {
            var theImage = PreviewCell(Settings.Default.userUpstreamLibrary, Settings.Default.userUpstreamCell, Settings.Default.userUpstreamField);

            if (this.UpstreamImage == null)
            {
                return;
            }
            this.UpstreamImage.Source = null;
            if (theImage != null)
            {
                this.UpstreamImage.Source = theImage;
            }

            RotateImageForC3D(UpstreamImage);

            Category category = this.FindCategoryFromBlockMemberDisplay(Settings.Default.userUpstreamDisplayMember, Settings.Default.userUpstreamCell);

            if (category == null)
            {
                return;
            }
            PayItemUtility.UpstreamPayItem = FindPayItemFromCellNameAndCategory(category, Settings.Default.userUpstreamCell, Settings.Default.userUpstreamDisplayMember);
        }

        /// <summary>
        /// Replaces the image's render transform with a group holding a zero-degree rotation, so
        /// any earlier transform is discarded and the preview shows unrotated.
        /// </summary>
        private void RotateImageForC3D(Image imageControl)
        {
            RotateTransform rotateTransform = new RotateTransform();
            rotateTransform.Angle = 0;
            TransformGroup transformGroup = new TransformGroup();
            transformGroup.Children.Add(rotateTransform);
            imageControl.RenderTransform = transformGroup;
        }

        /// <summary>
        /// Same steps as the upstream version for the center cell: build the preview, reset the
        /// rotation, then set PayItemUtility.CenterPayItem when a matching category is found.
        /// </summary>
        private void PopulateActiveCenterCellImage()
        {
            var theImage = this.PreviewCell(Settings.Default.userCenterLibrary, Settings.Default.userCenterCell, Settings.Default.userCenterField);

            if (this.CenterImage == null)
            {
                return;
            }
            this.CenterImage.Source = null;
            if (theImage != null)
            {
                this.CenterImage.Source = theImage;
            }
            RotateImageForC3D(CenterImage);
            Category category = this.FindCategoryFromBlockMemberDisplay(Settings.Default.userCenterDisplayMember, Settings.Default.userCenterCell);

            if (category == null)
            {
                return;
            }
            PayItemUtility.CenterPayItem = this.FindPayItemFromCellNameAndCategory(category, Settings.Default.userCenterCell, Settings.Default.userCenterDisplayMember);
        }

        /// <summary>
        /// Same steps for the downstream cell. The library setting is userDownStreamLibrary with a
        /// capital S, while the other downstream settings use a lower-case s.
        /// </summary>
        private void PopulateActiveDownStreamCellImage()
        {
            var theImage = PreviewCell(Settings.Default.userDownStreamLibrary, Settings.Default.userDownstreamCell, Settings.Default.userDownstreamField);

            if (this.DownstreamImage == null)
            {
                return;
            }
            this.DownstreamImage.Source = null;
            if (theImage != null)
            {
                this.DownstreamImage.Source = theImage;
            }

            RotateImageForC3D(DownstreamImage);

            Category category = this.FindCategoryFromBlockMemberDisplay(Settings.Default.userDownstreamDisplayMember, Settings.Default.userDownstreamCell);

            if (category == null)
            {
                return;
            }
            PayItemUtility.DownstreamPayItem = FindPayItemFromCellNameAndCategory(category, Settings.Default.userDownstreamCell, Settings.Default.userDownstreamDisplayMember);
        }

        #endregion Active Cell Image Populates

        #region Button Load & Save Pattern

        /// <summary>
        /// Handles the Click event of the ButtonLoadPattern control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonLoadPattern_Click(object sender, RoutedEventArgs e)
        {
            // Pattern.Open returns null when nothing is loaded, and then no setting changes.
            Pattern pattern = Pattern.Open();
            if (pattern == null)
            {
                return;
            }

            // apply pattern to form setting
            if (pattern.UpstreamChecked)
            {
                // The collection is cleared here and again inside FillUpstreamCellCombo, which
                // rebuilds it from the category of the settings just written. Those settings must
                // be written first, or that lookup would find the old block.
                this.upstreamBlockCollection.Clear();
                Settings.Default.userEnableUpstreamCell = true;
                Settings.Default.userUpstreamCell = pattern.UpstreamBlock.Name;
                Settings.Default.userUpstreamOffset = pattern.UpstreamOffset;
                Settings.Default.userUpstreamSpacing = pattern.UpstreamSpacing;
                Settings.Default.userUpstreamCellPlacement = pattern.UpstreamPlacement;
                Settings.Default.userUpstreamDisplayMember = pattern.UpstreamBlock.BlockDisplayMember;
                Settings.Default.userUpstreamLibrary = pattern.UpstreamBlock.LibraryFilePath;
                this.FillUpstreamCellCombo();

                this.PopulateActiveUpStreamCellImage();
            }
            else
            {
                // An unchecked upstream side in the pattern only disables the cell and clears its
                // preview; the other saved upstream settings keep their old values.
                Settings.Default.userEnableUpstreamCell = false;
                this.UpstreamImage.Source = null;
            }
            // Center settings change only when the pattern carries a center block; otherwise only
            // the center preview is cleared.
            if (pattern.CenterBlock != null)
            {
                this.centerBlockCollection.Clear();

                Block centerBlock = pattern.CenterBlock;
                Settings.Default.userCenterCell = centerBlock.Name;
                Settings.Default.userCenterDisplayMember = pattern.CenterBlock.BlockDisplayMember;
                Settings.Default.userCenterLibrary = centerBlock.LibraryFilePath;
                Settings.Default.userCenterOffset = pattern.CenterOffset;
                this.FillCenterCellCombo();

                this.PopulateActiveCenterCellImage();
            }
            else
            {
                this.CenterImage.Source = null;
            }
            if (pattern.DownstreamChecked)
            {
                this.downstreamBlockCollection.Clear();
                Settings.Default.userEnableDownstreamCell = true;
                Settings.Default.userDownstreamCell = pattern.DownstreamBlock.Name;
                Settings.Default.userDownstreamOffset = pattern.DownstreamOffset;
                Settings.Default.userDownstreamSpacing = pattern.DownstreamSpacing;
                Settings.Default.userDownstreamCellPlacement = pattern.DownstreamPlacement;
                Settings.Default.userDownstreamDisplayMember = pattern.DownstreamBlock.BlockDisplayMember;
                Settings.Default.userDownStreamLibrary = pattern.DownstreamBlock.LibraryFilePath;
                this.FillDownstreamCellCombo();

                this.PopulateActiveDownStreamCellImage();
            }
            else
            {
                Settings.Default.userEnableDownstreamCell = false;
                this.DownstreamImage.Source = null;
            }
            // Settings are saved once, after all three sides have been applied.
            Settings.Default.Save();
        }

        /// <summary>
        /// Saves the upstream pattern.
        /// </summary>
        /// <param name="pat">The pat.</param>
        private void SaveUpstreamPattern(ref Pattern pat)
        {
            // Reset first so that each early return below leaves the pattern with no upstream
            // cell. The early returns cover a disabled cell, an empty combo, no selection and a
            // blank block name.
            pat.UpstreamChecked = false;
            if (!Settings.Default.userEnableUpstreamCell)
            {
                return;
            }
            if (this.DropDownUpstreamCell.Items.Count == 0)
            {
                return;
            }
            Block blk = (Block)this.DropDownUpstreamCell.SelectedItem;

            if (blk == null)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(blk.Name))
            {
                return;
            }
            pat.UpstreamChecked = true;
            pat.UpstreamBlock = blk;
            // Placement comes from the combo's displayed text, while offset and spacing come from
            // Settings.
            pat.UpstreamPlacement = this.DropDownUpstreamCellPlacement.Text;
            pat.UpstreamOffset = Settings.Default.userUpstreamOffset;
            pat.UpstreamSpacing = Settings.Default.userUpstreamSpacing;
        }

        /// <summary>
        /// Saves the center pattern.
        /// </summary>
        /// <param name="pat">The pat.</param>
        private bool SaveCenterPattern(ref Pattern pat)
        {
            // Returns false when the center combo is empty, has no selection, or the selected
            // block has a blank name, and the caller then writes no pattern. A side cell on its
            // own is therefore never saved.
            if (this.DropDownCenterCell.Items.Count == 0)
            {
                return false;
            }
            Block blk = (Block)this.DropDownCenterCell.SelectedItem;
            if (blk == null)
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(blk.Name))
            {
                return false;
            }
            pat.CenterBlock = blk;
            pat.CenterOffset = Settings.Default.userCenterOffset;

            return true;
        }

        /// <summary>
        /// Saves the down stream pattern.
        /// </summary>
        /// <param name="pat">The pat.</param>
        private void SaveDownstreamPattern(ref Pattern pat)
        {
            // Same reset-then-fill rule as SaveUpstreamPattern, for the downstream side.
            pat.DownstreamChecked = false;
            if (!Settings.Default.userEnableDownstreamCell)
            {
                return;
            }
            if (this.DropDownDownstreamCell.Items.Count == 0)
            {
                return;
            }
            Block blk = (Block)this.DropDownDownstreamCell.SelectedItem;
            if (blk == null)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(blk.Name))
            {
                return;
            }
            pat.DownstreamChecked = true;
            pat.DownstreamBlock = blk;
            pat.DownstreamPlacement = this.DropDownDownstreamCellPlacement.Text;
            pat.DownstreamOffset = Settings.Default.userDownstreamOffset;
            pat.DownstreamSpacing = Settings.Default.userDownstreamSpacing;
        }

        /// <summary>
        /// Handles the Click event of the ButtonSavePattern control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonSavePattern_Click(object sender, RoutedEventArgs e)
        {
            // The center block is required. Upstream and downstream are added only after it
            // succeeds, and then Pattern.Save writes the result.
            Pattern pattern = new Pattern();
            if (!SaveCenterPattern(ref pattern))
            {
                return;
            }

            SaveUpstreamPattern(ref pattern);
            SaveDownstreamPattern(ref pattern);

            pattern.Save();
        }

        #endregion Button Load & Save Pattern

        #region Info Button

        private void ButtonInfo_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is modal, so this handler blocks until it closes.
            InformationWindow wind = new InformationWindow();
            wind.ShowDialog();
        }

        #endregion Info Button

        #region UI applications and control settings

        /// <summary>
        /// Checkboxes the enable upstream cell click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void CheckBoxEnableUpstreamCell_Click(object sender, RoutedEventArgs e)
        {
            // When the box is unchecked, only the upstream preview is cleared before returning.
            // When it is checked, the spacing, cell justification and edge justification lists are
            // rebuilt for the new state before the preview is refreshed.
            if (!Settings.Default.userEnableUpstreamCell)
            {
                this.UpstreamImage.Source = null;
                return;
            }
            this.UpdateSpacingStyle();
            this.UpdateJustificationCellItems();
            this.UpdateJustificationEdgeItems();
            this.PopulateActiveUpStreamCellImage();
        }

        /// <summary>
        /// Checkboxes the enable downstream cell click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void CheckBoxEnableDownstreamCell_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as the upstream check box, for the downstream cell and its preview.
            if (!Settings.Default.userEnableDownstreamCell)
            {
                this.DownstreamImage.Source = null;
                return;
            }
            this.UpdateSpacingStyle();
            this.UpdateJustificationCellItems();
            this.UpdateJustificationEdgeItems();
            this.PopulateActiveDownStreamCellImage();
        }

        /// <summary>
        /// Updates the justification edge items.
        /// </summary>
        private void UpdateJustificationEdgeItems()
        {
            // The saved choice in Settings.userJustificationEdge is kept when the rebuilt list
            // still holds it; otherwise the default index applies.
            string selectedItem = string.Empty;
            if (!string.IsNullOrEmpty(Settings.Default.userJustificationEdge))
            {
                selectedItem = Settings.Default.userJustificationEdge;
            }
            int defaultIndex = 0;
            this.justificationEdgeItems.Clear();

            // With a side cell enabled, the list is Upstream Edge, Origin, Downstream Edge with
            // defaultIndex 1. With neither enabled it is Origin alone at index 0, so the default
            // is Origin in both cases.
            if (this.CheckBoxEnableUpstreamCell.IsChecked == true || this.CheckBoxEnableDownstreamCell.IsChecked == true)
            {
                this.justificationEdgeItems.Add("Upstream Edge");
                this.justificationEdgeItems.Add("Origin");
                this.justificationEdgeItems.Add("Downstream  Edge");
                defaultIndex = 1;
            }
            else
            {
                this.justificationEdgeItems.Add("Origin");
                defaultIndex = 0;
            }

            // Contains compares the saved text with the combo's items exactly. A saved value must
            // therefore match an item string character for character, including the two spaces in
            // the downstream label.
            if (this.JustificationEdgeC3D.Items.Contains(selectedItem))
            {
                this.JustificationEdgeC3D.Text = selectedItem;
                return;
            }
            this.JustificationEdgeC3D.SelectedIndex = defaultIndex;
        }

        /// <summary>
        /// Updates the items in the cell justification combo box
        /// prefix of the cells are determined by which cells are
        /// shown. from (Upstream Block, Center Block, Downstream Block)
        /// when not shown they are removed from the combo.
        /// </summary>
        private void UpdateJustificationCellItems()
        {
            // Mirrors the edge list: the saved userJustificationCell is restored when it is still
            // among the rebuilt items.
            string selectedItem = string.Empty;
            if (!string.IsNullOrEmpty(Settings.Default.userJustificationCell))
            {
                selectedItem = Settings.Default.userJustificationCell;
            }
            int defaultIndex = 0;
            this.justificationCellItems.Clear();
            var bText = "Block";
            // When the upstream block is listed it takes index 0, so defaultIndex becomes 1 to
            // keep Center Block the default. Without it, Center Block sits at index 0.
            if (this.CheckBoxEnableUpstreamCell.IsChecked == true)
            {
                this.justificationCellItems.Add("Upstream " + bText);
                defaultIndex = 1;
            }
            this.justificationCellItems.Add("Center " + bText);
            if (this.CheckBoxEnableDownstreamCell.IsChecked == true)
            {
                this.justificationCellItems.Add("Downstream  " + bText);
            }

            if (this.JustificationCellC3D.Items.Contains(selectedItem))
            {
                this.JustificationCellC3D.Text = selectedItem;
                return;
            }
            this.JustificationCellC3D.SelectedIndex = defaultIndex;
        }

        /// <summary>
        /// Updates the items in the combo box that defines
        /// how cells are spaced.
        ///Increment - This style uses the Upstream Spacing and the Downstream Spacing fields to increment the placement of the cells from the alignment.
        ///Once - This style places only one important cell at an object. It is intended for use with end post and line posts, but only requires one cell to be placed.If you need to recreate just the important cell at an existing group, use this setting and no other cells will be added.
        ///Even - This style requires a spacing amount, which is supplied in the Spacing field.Cells are then defined using equal spacing.
        ///Increment and Even only - Max Spacing - This style requires a maximum spacing amount, which is supplied in the Spacing field.Cells are spaced equal distance apart, but the spacing can range from zero to this maximum amount.Cell placement can be determined using Beginning and Ending buffer distances.
        ///Increment and Even only - End Points - This style is intended for use with alignments and places cells at the start and ending points of the alignment.
        ///Increment and Even only - Each Vertex - This style is intended for use with alignments and places cells at the geometry nodes of the alignment.Neither spacing nor buffers are applicable.
        /// </summary>
        private void UpdateSpacingStyle()
        {
            // The saved userSpacingStyle is restored when the rebuilt list still contains it.
            string selectedItem = string.Empty;
            if (!string.IsNullOrEmpty(Settings.Default.userSpacingStyle))
            {
                selectedItem = Settings.Default.userSpacingStyle;
            }
            this.spacingStyleItems.Clear();
            // With either side cell enabled, only Increment and Once are offered; with neither,
            // all six styles are listed in enum order.
            if (this.CheckBoxEnableUpstreamCell.IsChecked == true || this.CheckBoxEnableDownstreamCell.IsChecked == true)
            {
                this.spacingStyleItems.Add("Increment");
                this.spacingStyleItems.Add("Once");
            }
            else
            {
                this.spacingStyleItems.Add("Increment");
                this.spacingStyleItems.Add("Once");
                this.spacingStyleItems.Add("Even");
                this.spacingStyleItems.Add("Max Spacing");
                this.spacingStyleItems.Add("End Points");
                this.spacingStyleItems.Add("Each Vertex");
            }

            // Unlike the justification methods, this checks the backing collection instead of the
            // combo's Items. The fallback is index 0, Increment.
            if (this.spacingStyleItems.Contains(selectedItem))
            {
                this.SpacingStyleC3D.Text = selectedItem;
                return;
            }
            this.SpacingStyleC3D.SelectedIndex = (int)SpacingStyleName.INCREMENT;
        }

        #endregion UI applications and control settings

        #region INotifyPropertyChanged Implementation

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies the property changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // CallerMemberName supplies the calling property's name, for example
            // "SpacingStyleItems" when that setter runs, so the bindings on that property refresh.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged Implementation

        #region Initialize Databases

        /// <summary>
        /// Initializes the aec merge database.
        /// </summary>
        private void InitializeAECMergeDatabase()
        {
            // Looks for the merge database in three places in order: the path saved in Settings, a
            // file under the folder named by a machine-wide registry value, then a file the user
            // picks. The first file that exists is loaded into Program.aecdb and its path is
            // saved.
            string dbSettingPath = Settings.Default.userAECMergeDatabaseLocation;

            if (File.Exists(dbSettingPath))
            {
                SetActiveAECMergeDb(dbSettingPath);
                return;
            }
            // A saved path that no longer points at a file is cleared and saved before the search
            // goes on.
            Settings.Default.userAECMergeDatabaseLocation = string.Empty;
            Settings.Default.Save();
            // OpenSubKey returns null when the key is missing, and the as-string cast gives null
            // when the value is missing or is not a string. Either case ends the search with no
            // database loaded.
            RegistryKey peltelinKey = Registry.LocalMachine.OpenSubKey(@"Software\PELTELIN\PELTELIN_CONNECT");
            if (peltelinKey == null)
            {
                return;
            }
            string peltelinOrgFolder = peltelinKey.GetValue("PELTELIN_ORGANIZATION") as string;
            peltelinKey.Close();
            if (string.IsNullOrEmpty(peltelinOrgFolder))
            {
                return;
            }
            // The fixed relative file path is appended to the folder read from the registry.
            dbSettingPath = System.IO.Path.Combine(peltelinOrgFolder, @"PELTELIN\Asset Manager\AECMERGE.XML");

            if (File.Exists(dbSettingPath))
            {
                Settings.Default.userAECMergeDatabaseLocation = dbSettingPath;
                Settings.Default.Save();
                SetActiveAECMergeDb(dbSettingPath);
                return;
            }
            if (!File.Exists(dbSettingPath))
            {
                // Cancelling the dialog returns an empty string, which File.Exists rejects, so
                // nothing is loaded or saved.
                dbSettingPath = BrowseForDbPath("AEC Merge Database");
                if (!File.Exists(dbSettingPath))
                {
                    return;
                }
            }

            // A browsed file is loaded before its path is saved, so a file that fails to
            // deserialize throws before it is stored in Settings.
            SetActiveAECMergeDb(dbSettingPath);
            Settings.Default.userAECMergeDatabaseLocation = dbSettingPath;
            Settings.Default.Save();
        }

        /// <summary>
        /// Initializes the PayItem Database.
        /// </summary>
        private void InitializePayItemDatabase()
        {
            // Same three-step search as InitializeAECMergeDatabase, for the pay item database
            // loaded into pid.
            string dbSettingPath = Settings.Default.userPayItemDatabaseLocation;

            if (File.Exists(dbSettingPath))
            {
                SetActivePID(dbSettingPath);
                return;
            }
            Settings.Default.userPayItemDatabaseLocation = string.Empty;
            Settings.Default.Save();
            RegistryKey peltelinKey = Registry.LocalMachine.OpenSubKey(@"Software\PELTELIN\PELTELIN_CONNECT");
            if (peltelinKey == null)
            {
                return;
            }
            string peltelinOrgFolder = peltelinKey.GetValue("PELTELIN_ORGANIZATION") as string;
            peltelinKey.Close();
            if (string.IsNullOrEmpty(peltelinOrgFolder))
            {
                return;
            }
            dbSettingPath = System.IO.Path.Combine(peltelinOrgFolder, @"PELTELIN\StandardsData\payitemdb.xml");

            if (File.Exists(dbSettingPath))
            {
                Settings.Default.userPayItemDatabaseLocation = dbSettingPath;
                Settings.Default.Save();
                SetActivePID(dbSettingPath);
                return;
            }
            if (!File.Exists(dbSettingPath))
            {
                dbSettingPath = BrowseForDbPath("Payitem Database");
                if (!File.Exists(dbSettingPath))
                {
                    return;
                }
            }

            SetActivePID(dbSettingPath);
            Settings.Default.userPayItemDatabaseLocation = dbSettingPath;
            Settings.Default.Save();
        }

        /// <summary>
        /// Reads the whole XML file into a new PayitemDatabase. A malformed file makes Deserialize
        /// throw, and the constructor's catch logs it.
        /// </summary>
        private void SetActivePID(string fullPath)
        {
            using (TextReader reader = new StreamReader(fullPath))
            {
                XmlSerializer sz = new XmlSerializer(typeof(PayitemDatabase));
                pid = (PayitemDatabase)sz.Deserialize(reader);
            }
        }

        /// <summary>
        /// Same deserialization into the shared static Program.aecdb, so every user of that field
        /// sees the newly loaded merge database.
        /// </summary>
        private void SetActiveAECMergeDb(string fullPath)
        {
            using (TextReader reader = new StreamReader(fullPath))
            {
                XmlSerializer sz = new XmlSerializer(typeof(AECMergeDatabase));
                Program.aecdb = (AECMergeDatabase)sz.Deserialize(reader);
            }
        }

        /// <summary>
        /// Browses for database path.
        /// </summary>
        /// <param name="title">The dialog's title, naming the database asked for.</param>
        /// <returns></returns>
        private string BrowseForDbPath(string title)
        {
            // A Windows Forms open-file dialog shown from WPF, with XML files listed first and an
            // all-files option.
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();

            dialog.Filter = "Xml file (*.xml)|*.xml|All files (*.*)|*.*";
            dialog.Multiselect = false;
            dialog.Title = title;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return dialog.FileName;
            }
            return string.Empty;
        }

        #endregion Initialize Databases

        #region FillCombo

        /// <summary>
        /// Builds a library path two folders above the application executable, because each
        /// GetParent drops one trailing segment. For example, an AppExecutable of
        /// C:\Tools\bin\Plugin.dll yields C:\Tools, then C:\Tools\Data\Blocks\ followed by the
        /// library name. A blank library name gives an empty path.
        /// </summary>
        private static string GetCellLibraryPath(PayItem pi)
        {
            if (string.IsNullOrWhiteSpace(pi.attributes.BlockLibrary))
            {
                return string.Empty;
            }
            string root = new ApplicationFolders
            {
                AssemblyLocation = typeof(PlaceBlockGroupForm).Assembly.Location
            }.AppExecutable;
            root = Directory.GetParent(root).FullName;
            root = Directory.GetParent(root).FullName;
            root = Path.Combine(root, @"Data\Blocks\" + pi.attributes.BlockLibrary);
            return root;
        }

        /// <summary>
        /// Recursives the function to get all categories.
        /// </summary>
        /// <param name="cats">The cats.</param>
        private void GetCategories(List<Category> cats)
        {
            // Pre-order recursion adds each category before descending into its subcategories. It
            // appends to the existing list, so a second run would add each category again.
            foreach (Category cat in cats)
            {
                this.masterListOfCategories.Add(cat);
                GetCategories(cat.Categories);
            }
        }

        /// <summary>
        /// Determines whether the selected pi number matches the description.
        /// </summary>
        /// <param name="pi">The pi.</param>
        /// <param name="pinumber">The pi number.</param>
        /// <returns>
        ///   <c>true</c> if [is match selected pi] [the specified pi]; otherwise, <c>false</c>.
        /// </returns>
        private bool PIMatchSelectedCombo(PayItem pi, string pinumber)
        {
            // A blank Id never matches. Otherwise Equals compares ordinally and case-sensitively,
            // so "12-3" does not match " 12-3".
            if (string.IsNullOrWhiteSpace(pi.attributes.Id))
            {
                return false;
            }
            if (pi.attributes.Id.Equals(pinumber))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Items the equals cell name.
        /// </summary>
        /// <param name="pi">The pi.</param>
        /// <param name="cellname">The cellname.</param>
        /// <returns></returns>
        private bool PIEqualsCellName(PayItem pi, string cellname)
        {
            // Same rule for the block name: a blank name never matches, and others need an exact
            // case-sensitive match.
            if (string.IsNullOrWhiteSpace(pi.attributes.Block))
            {
                return false;
            }
            if (pi.attributes.Block.Equals(cellname))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the <see cref="PayItem"/> from cell name and matching category.
        /// </summary>
        /// <param name="cat">The cat.</param>
        /// <param name="cellName">Name of the cell.</param>
        /// <returns></returns>
        private PayItem FindPayItemFromCellNameAndCategory(Category cat, string cellName, string memberdisplay)
        {
            // Returns the first pay item in cat whose block name equals cellName and whose Id
            // equals the last parenthesized text in memberdisplay. It returns null for a null
            // category or when nothing matches.
            if (cat == null)
            {
                return null;
            }
            var pinum = this.PiNumberFromMemberDisplay(memberdisplay);
            foreach (PayItem pi in cat.PayItems)
            {
                if (this.PIEqualsCellName(pi, cellName) && this.PIMatchSelectedCombo(pi, pinum))
                {
                    return pi;
                }
            }
            return null;
        }

        /// <summary>
        /// Pi the number from member display.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <returns></returns>
        private string PiNumberFromMemberDisplay(string description)
        {
            // RightToLeft makes matching start from the end, so the last parenthesized group wins:
            // "Post Type A (12-345)" gives "12-345", and "A (1) B (2)" gives "2". Text without
            // parentheses gives an empty group value, which matches no pay item because blank Ids
            // are rejected.
            var regexObj = new Regex(@"\((.*?)\)", RegexOptions.RightToLeft);

            return regexObj.Match(description).Groups[1].Value;
        }

        /// <summary>
        /// Finds the category from block member display.
        /// </summary>
        /// <param name="memberdisplay">The memberdisplay.</param>
        /// <param name="cellname">The cellname.</param>
        /// <returns></returns>
        private Category FindCategoryFromBlockMemberDisplay(string memberdisplay, string cellname)
        {
            // Searches the categories in flattened order and returns the first one holding a pay
            // item with this cell name and number. A pay item listed under several categories
            // resolves to the first of them.
            var pinum = this.PiNumberFromMemberDisplay(memberdisplay);
            foreach (Category cat in this.masterListOfCategories)
            {
                foreach (PayItem pi in cat.PayItems)
                {
                    if (this.PIEqualsCellName(pi, cellname) && this.PIMatchSelectedCombo(pi, pinum))
                    {
                        return cat;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Fills the upstream cell combo.
        /// </summary>
        private void FillUpstreamCellCombo()
        {
            // Rebuilds the upstream list from the whole category of the saved upstream cell, so
            // the combo offers that cell's siblings. When no category matches, the list stays
            // empty and PayItemUtility.UpstreamPayItem is left unchanged.
            if (this.pid == null)
            {
                return;
            }
            if (this.masterListOfCategories == null)
            {
                return;
            }
            this.upstreamBlockCollection.Clear();

            Category category = this.FindCategoryFromBlockMemberDisplay(Settings.Default.userUpstreamDisplayMember, Settings.Default.userUpstreamCell);

            if (category == null)
            {
                return;
            }
            PayItemUtility.UpstreamPayItem = this.FindPayItemFromCellNameAndCategory(category, Settings.Default.userUpstreamCell, Settings.Default.userUpstreamDisplayMember);
            // Every pay item in the category becomes a Block, including any with a blank block
            // name.
            foreach (PayItem pi in category.PayItems)
            {
                upstreamBlockCollection.Add(BuildPIBlock(pi));
            }
        }

        /// <summary>
        /// Fills the center cell combo.
        /// </summary>
        private void FillCenterCellCombo()
        {
            // Same steps as the upstream fill, for the center list and
            // PayItemUtility.CenterPayItem.
            if (this.pid == null)
            {
                return;
            }
            if (this.masterListOfCategories == null)
            {
                return;
            }
            this.centerBlockCollection.Clear();

            Category category = this.FindCategoryFromBlockMemberDisplay(Settings.Default.userCenterDisplayMember, Settings.Default.userCenterCell);

            if (category == null)
            {
                return;
            }
            PayItemUtility.CenterPayItem = this.FindPayItemFromCellNameAndCategory(category, Settings.Default.userCenterCell, Settings.Default.userCenterDisplayMember);
            foreach (PayItem pi in category.PayItems)
            {
                centerBlockCollection.Add(BuildPIBlock(pi));
            }
        }

        /// <summary>
        /// Fills the downstream cell combo.
        /// </summary>
        private void FillDownstreamCellCombo()
        {
            // Same steps as the upstream fill, for the downstream list and
            // PayItemUtility.DownstreamPayItem.
            if (this.pid == null)
            {
                return;
            }
            if (this.masterListOfCategories == null)
            {
                return;
            }
            this.downstreamBlockCollection.Clear();

            Category category = this.FindCategoryFromBlockMemberDisplay(Settings.Default.userDownstreamDisplayMember, Settings.Default.userDownstreamCell);

            if (category == null)
            {
                return;
            }
            PayItemUtility.DownstreamPayItem = this.FindPayItemFromCellNameAndCategory(category, Settings.Default.userDownstreamCell, Settings.Default.userDownstreamDisplayMember);
            foreach (PayItem pi in category.PayItems)
            {
                downstreamBlockCollection.Add(BuildPIBlock(pi));
            }
        }

        /// <summary>
        /// Copies pay item attributes into a new Block: Level takes the pay item's Layer, and
        /// LibraryFilePath comes from GetCellLibraryPath. Being static and internal, it can be
        /// called without a form instance.
        /// </summary>
        internal static Block BuildPIBlock(PayItem pi)
        {
            return new Block
            {
                payitem = pi,
                Name = pi.attributes.Block,
                LibraryFilePath = GetCellLibraryPath(pi),
                Description = pi.attributes.Description,
                Id = pi.attributes.Id,
                Level = pi.attributes.Layer,
            };
        }

        /// <summary>
        /// Previews the cell.
        /// </summary>
        /// <param name="library">The library.</param>
        /// <param name="cell">The cell.</param>
        /// <param name="field">The field.</param>
        /// <returns></returns>
        private BitmapImage PreviewCell(string library, string cell, string field)
        {
            // Delegates to BuildPreviews; every caller treats a null result as no image.
            BuildPreviews build = new BuildPreviews(library, cell, field);
            return build.BuildPreview();
        }

        #endregion FillCombo

        #region Browse Buttons

        /// <summary>
        /// Event handles opening the payitem class for upstream
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">This argument.</param>
        private void BrowseUpstreamCell_Click(object sender, RoutedEventArgs e)
        {
            this.upstreamBlockCollection.Clear();
            // The list was cleared before the dialog opened, so a cancel leaves the combo empty.
            var window = this.OpenPID();

            if (window == null)
            {
                return;
            }
            // The list is refilled from the dialog's BlockCollection, and then the chosen block's
            // name, display text and library are written to Settings.
            foreach (Block blk in window.BlockCollection)
            {
                this.upstreamBlockCollection.Add(blk);
            }

            Settings.Default.userUpstreamCell = window.SelectedBlock.Name;
            Settings.Default.userUpstreamDisplayMember = window.SelectedBlock.BlockDisplayMember;
            Settings.Default.userUpstreamLibrary = window.SelectedBlock.LibraryFilePath;

            // Settings.Save and the preview update run only when a category matches. Otherwise the
            // new values stay unsaved in memory and the previous preview stays on screen.
            Category category = this.FindCategoryFromBlockMemberDisplay(Settings.Default.userUpstreamDisplayMember, Settings.Default.userUpstreamCell);
            if (category == null)
            {
                return;
            }
            PayItemUtility.UpstreamPayItem = FindPayItemFromCellNameAndCategory(category, Settings.Default.userUpstreamCell, Settings.Default.userUpstreamDisplayMember);
            Settings.Default.Save();
            var theImage = this.PreviewCell(window.SelectedBlock.LibraryFilePath, window.SelectedBlock.Name, Settings.Default.userUpstreamField);

            if (theImage != null)
            {
                this.UpstreamImage.Source = theImage;
            }
            RotateImageForC3D(UpstreamImage);
        }

        /// <summary>
        /// Event handles opening the payitem class for center
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">This argument.</param>
        private void BrowseCenterCell_Click(object sender, RoutedEventArgs e)
        {
            this.centerBlockCollection.Clear();

            var window = this.OpenPID();
            if (window == null)
            {
                return;
            }
            foreach (Block blk in window.BlockCollection)
            {
                this.centerBlockCollection.Add(blk);
            }

            Settings.Default.userCenterCell = window.SelectedBlock.Name;
            Settings.Default.userCenterDisplayMember = window.SelectedBlock.BlockDisplayMember;
            Settings.Default.userCenterLibrary = window.SelectedBlock.LibraryFilePath;
            // Unlike the upstream and downstream handlers, the center settings are saved right
            // after they are written, so they persist even when no category matches.
            Settings.Default.Save();

            Category category = FindCategoryFromBlockMemberDisplay(Settings.Default.userCenterDisplayMember, Settings.Default.userCenterCell);

            if (category == null)
            {
                return;
            }
            PayItemUtility.CenterPayItem = FindPayItemFromCellNameAndCategory(category, Settings.Default.userCenterCell, Settings.Default.userCenterDisplayMember);
            // The old center image is cleared before the new preview is built, so a null preview
            // leaves it blank.
            if (this.CenterImage == null)
            {
                return;
            }
            this.CenterImage.Source = null;

            //set image
            var theImage = PreviewCell(window.SelectedBlock.LibraryFilePath, window.SelectedBlock.Name, Settings.Default.userCenterField);
            if (theImage != null)
            {
                this.CenterImage.Source = theImage;
            }
            RotateImageForC3D(CenterImage);
        }

        /// <summary>
        /// Event handles opening the payitem class for downstream
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">This argument.</param>
        private void BrowseDownstreamCell_Click(object sender, RoutedEventArgs e)
        {
            this.downstreamBlockCollection.Clear();
            var window = this.OpenPID();
            if (window == null)
            {
                return;
            }
            foreach (Block blk in window.BlockCollection)
            {
                this.downstreamBlockCollection.Add(blk);
            }

            Settings.Default.userDownstreamCell = window.SelectedBlock.Name;
            Settings.Default.userDownstreamDisplayMember = window.SelectedBlock.BlockDisplayMember;
            Settings.Default.userDownStreamLibrary = window.SelectedBlock.LibraryFilePath;

            Category category = this.FindCategoryFromBlockMemberDisplay(Settings.Default.userDownstreamDisplayMember, Settings.Default.userDownstreamCell);

            // As in the upstream handler, Save and the preview update run only after a category is
            // found, and the old image is cleared first.
            if (category == null)
            {
                return;
            }
            PayItemUtility.DownstreamPayItem = this.FindPayItemFromCellNameAndCategory(category, Settings.Default.userDownstreamCell, Settings.Default.userDownstreamDisplayMember);
            Settings.Default.Save();
            if (this.DownstreamImage == null)
            {
                return;
            }
            this.DownstreamImage.Source = null;

            //set image
            BitmapImage theImage = this.PreviewCell(window.SelectedBlock.LibraryFilePath, window.SelectedBlock.Name, Settings.Default.userDownstreamField);

            if (theImage != null)
            {
                this.DownstreamImage.Source = theImage;
            }
            RotateImageForC3D(DownstreamImage);
        }

        /// <summary>
        /// Handles opening the Payitem database and finds Cell Block and Display Member names from the selected PayItem
        /// </summary>
        /// <returns></returns>
        private PlaceBlockGroupPayItemDatabaseWindow OpenPID()
        {
            // Returns null without showing a dialog when no pay item database is loaded. Otherwise
            // it returns the window only when it closed with DialogResult true, so callers can
            // read BlockCollection and SelectedBlock from it.
            if (this.pid == null)
            {
                return null;
            }
            PlaceBlockGroupPayItemDatabaseWindow window = new PlaceBlockGroupPayItemDatabaseWindow();

            window.ShowDialog();
            if (window.DialogResult == true)
            {
                return window;
            }
            return null;
        }

        #endregion Browse Buttons

        #region AddBlocksToDrawing

        private void ButtonPlacePattern_Click(object sender, RoutedEventArgs e)
        {
            this.AddBlocksToDrawing();
        }

        /// <summary>
        /// Adds the blocks to drawing.
        /// </summary>
        public void AddBlocksToDrawing()
        {
            // A curve must be chosen with the select entity button first; otherwise the user is
            // told and nothing is drawn.
            if (curveEntity == null)
            {
                Active.InfoMessage("Select Entity/Alignment and try again.");
                return;
            }
            Drawing.Draw draw = new Drawing.Draw(this.UpStreamBlockCollection, this.CenterBlockCollection, this.DownStreamBlockCollection);
            var selectedAlignment = BlockGroupUtility.GetAlignmentByName(Settings.Default.userElementId);

            draw.CurveEntity = curveEntity;

            draw.SelectedCurveStartingPoint = this.curveEntity.StartPoint;

            draw.SelectedCurveEndingPoint = this.curveEntity.EndPoint;

            // Begin and end points come from the tags set by the selection buttons. A missing tag
            // falls back to the curve's own end, and the fallback is logged and reported.
            if (BeginPointC3D.Tag != null)
            {
                draw.BeginPoint = (Point3d)BeginPointC3D.Tag;
            }
            else
            {
                draw.BeginPoint = curveEntity.StartPoint;
                var message = "BeginPointC3D.Tag is null";
                Program.Log(message);
                Active.InfoMessage(message);
            }
            if (EndPointC3D.Tag != null)
            {
                draw.EndPoint = (Point3d)EndPointC3D.Tag;
            }
            else
            {
                draw.EndPoint = curveEntity.EndPoint;
                var message = "EndPointC3D.Tag is null";
                Program.Log(message);
                Active.InfoMessage(message);
            }

            // The offset curves start null and are filled in only after the side pick below.
            draw.UpstreamBlockOffsetCurve = null;
            draw.CenterBlockOffsetCurve = null;
            draw.DownstreamBlockOffsetCurve = null;
            draw.UpstreamOffset = Settings.Default.userUpstreamOffset;
            draw.CenterOffset = Settings.Default.userCenterOffset;
            draw.DownstreamOffset = Settings.Default.userDownstreamOffset;
            draw.SpacingAmount = Settings.Default.userSpacing;

            // OSMODE holds the running object snap settings. It is set to 0 so the side pick takes
            // the raw cursor position, and it is restored to the saved value after the prompt
            // whatever its status.
            var oldOSMode = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("OSMODE");

            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("OSMODE", 0);
            // The point monitor handler is attached only for the duration of the GetPoint prompt
            // and is detached right after it.
            PointMonitorEventHandlers ph = new PointMonitorEventHandlers();
            Active.Editor.PointMonitor += ph.SelectOffset_PointMonitor;

            PromptPointResult res = Active.Editor.GetPoint("\n Specify point on side to offset");
            this.lastCursorPoint = res.Value;
            Active.InfoMessage("\n Selected Point: " + this.lastCursorPoint.ToString());
            // The closest point is found with extend false, so it lies on the curve itself. It
            // sets how far along the curve the offset side is tested.
            Point3d ptClosestPoint = curveEntity.GetClosestPointTo(res.Value, false);
            draw.PointOnUserSelectedCurve = ptClosestPoint;

            Active.Editor.PointMonitor -= ph.SelectOffset_PointMonitor;

            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("OSMODE", oldOSMode);

            // A cancelled or failed pick returns here, after the snaps and the monitor have been
            // restored, and the selected curve is kept.
            if (res.Status != PromptStatus.OK)
            {
                return;
            }
            // Each positive offset is passed by ref to DetermineOffsetToUse, which returns the
            // offset curve on the picked side and negates the value for the negative side. For
            // example, 3 with the cursor on the negative side becomes -3. Zero or negative offsets
            // get no offset curve and keep their value.
            double offsetIO;

            offsetIO = draw.UpstreamOffset;
            draw.UpstreamBlockOffsetCurve = (draw.UpstreamOffset > 0) ? DetermineOffsetToUse(ref offsetIO, ptClosestPoint) : null;
            draw.UpstreamOffset = offsetIO;

            offsetIO = draw.CenterOffset;
            draw.CenterBlockOffsetCurve = (draw.CenterOffset > 0) ? DetermineOffsetToUse(ref offsetIO, ptClosestPoint) : null;
            draw.CenterOffset = offsetIO;

            offsetIO = draw.DownstreamOffset;
            draw.DownstreamBlockOffsetCurve = (draw.DownstreamOffset > 0) ? DetermineOffsetToUse(ref offsetIO, ptClosestPoint) : null;
            draw.DownstreamOffset = offsetIO;

            // Drawing exceptions are logged rather than shown. The curve is cleaned up either way,
            // so each placement needs a new selection.
            try
            {
                draw.DrawBlocks();
                Active.InfoMessage("Blocks Placement Complete.");
            }
            catch (System.Exception ex)
            {
                Program.LogEx(ex);
            }
            this.CleanUpCurveEntity();
        }

        /// <summary>
        /// Picks the offset side nearest the cursor. It makes curves at +offset and -offset and
        /// samples each at the picked point's distance along the original curve, clamped to its own
        /// length. Example: line (0,0)-(10,0), cursor (4,2.5), offset 2 gives distance 4 and
        /// samples (4,2) and (4,-2). Their cursor distances are 0.5 and 4.5, so the y=2 curve is
        /// returned, with offset negated if it came from -offset.
        /// </summary>
        private Curve DetermineOffsetToUse(ref double offset, Point3d pointOnCurve)
        {
            if (curveEntity == null)
            {
                return null;
            }
            double distToPoint = curveEntity.GetDistAtPoint(pointOnCurve);

            var posCurves = curveEntity.GetOffsetCurves(offset);
            var negCurves = curveEntity.GetOffsetCurves(-offset);
            // When either side yields more than one curve, the user is told and null is returned
            // with offset unchanged, so the caller stores no offset curve for that block.
            if (posCurves.Count > 1 || negCurves.Count > 1)
            {
                Active.InfoMessage("More than one positive or negitive offset curve found.");
                return null;
            }
            Curve posOffsetCurve = (Curve)posCurves[0];
            Curve negOffsetCurve = (Curve)negCurves[0];

            double posOffsetDist = 0;
            double negOffsetDist = 0;
            if (posOffsetCurve != null)
            {
                // GetDistAtPoint at the end point gives the offset curve's length, and Math.Min
                // keeps the sample distance within it.
                Point3d checkPoint = posOffsetCurve.GetPointAtDist(Math.Min(distToPoint, posOffsetCurve.GetDistAtPoint(posOffsetCurve.EndPoint)));
                posOffsetDist = checkPoint.DistanceTo(this.lastCursorPoint);
            }
            if (negOffsetCurve != null)
            {
                Point3d checkPoint = negOffsetCurve.GetPointAtDist(Math.Min(distToPoint, negOffsetCurve.GetDistAtPoint(negOffsetCurve.EndPoint)));
                negOffsetDist = checkPoint.DistanceTo(this.lastCursorPoint);
            }

            // Only a strictly nearer positive side wins; a tie goes to the negative side, which
            // also negates offset.
            if (posOffsetDist < negOffsetDist)
            {
                return posOffsetCurve;
            }

            offset = -offset;
            return negOffsetCurve;
        }

        #endregion AddBlocksToDrawing

        #region Property Handlers on Form

        /// <summary>
        /// Tunnels the preview text input.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.TextCompositionEventArgs"/> instance containing the event data.</param>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text is rejected when it contains any character other than a digit, '.' or
            // '-'. For example, "7" and "-" pass, while "a" or "," is blocked.
            e.Handled = new Regex("[^0-9.-]+").IsMatch(e.Text);
        }

        /// <summary>
        /// Event thrown when focus is lost
        /// used to update text.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void DropDownCenterCell_LostFocus(object sender, RoutedEventArgs e)
        {
            // Ignored until construction has finished. An empty combo, blank text or no selection
            // leaves everything unchanged. Otherwise the chosen block is written to the center
            // settings and its category is looked up; only when one is found are the pay item
            // published, Settings saved and the preview rebuilt.
            if (!this.isinitialized)
            {
                return;
            }
            try
            {
                var value = (ComboBox)sender;

                if (value.Items.Count == 0)
                {
                    return;
                }
                if (string.IsNullOrWhiteSpace(value.Text))
                {
                    return;
                }
                Block blockFromSelectedItem = (Block)value.SelectedItem;

                if (blockFromSelectedItem == null)
                {
                    return;
                }
                Settings.Default.userCenterCell = blockFromSelectedItem.Name;
                Settings.Default.userCenterDisplayMember = blockFromSelectedItem.BlockDisplayMember;
                Settings.Default.userCenterLibrary = blockFromSelectedItem.LibraryFilePath;

                Category category = this.FindCategoryFromBlockMemberDisplay(Settings.Default.userCenterDisplayMember, Settings.Default.userCenterCell);

                if (category == null)
                {
                    return;
                }
                PayItemUtility.CenterPayItem = this.FindPayItemFromCellNameAndCategory(category, Settings.Default.userCenterCell, Settings.Default.userCenterDisplayMember);
                Settings.Default.Save();
                this.PopulateActiveCenterCellImage();
            }
            catch (System.Exception fatalex)
            {
                Program.LogEx(fatalex);
            }
        }

        /// <summary>
        /// Event thrown when focus is lost
        /// used to update text.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void DropDownUpstreamCell_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same steps as the center handler, writing the upstream settings and
            // PayItemUtility.UpstreamPayItem.
            if (!this.isinitialized)
            {
                return;
            }
            try
            {
                var value = (ComboBox)sender;

                if (value.Items.Count == 0)
                {
                    return;
                }
                if (string.IsNullOrWhiteSpace(value.Text))
                {
                    return;
                }
                Block blockFromSelectedItem = (Block)value.SelectedItem;

                if (blockFromSelectedItem == null)
                {
                    return;
                }
                Settings.Default.userUpstreamCell = blockFromSelectedItem.Name;
                Settings.Default.userUpstreamDisplayMember = blockFromSelectedItem.BlockDisplayMember;
                Settings.Default.userUpstreamLibrary = blockFromSelectedItem.LibraryFilePath;

                Category category = this.FindCategoryFromBlockMemberDisplay(Settings.Default.userUpstreamDisplayMember, Settings.Default.userUpstreamCell);

                if (category == null)
                {
                    return;
                }
                PayItemUtility.UpstreamPayItem = this.FindPayItemFromCellNameAndCategory(category, Settings.Default.userUpstreamCell, Settings.Default.userUpstreamDisplayMember);
                Settings.Default.Save();
                this.PopulateActiveUpStreamCellImage();
            }
            catch (System.Exception fatalex)
            {
                Program.LogEx(fatalex);
            }
        }

        /// <summary>
        /// Event thrown when focus is lost
        /// used to update text.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void DropDownDownstreamCell_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same steps as the center handler, writing the downstream settings, including
            // userDownStreamLibrary, and PayItemUtility.DownstreamPayItem.
            if (!this.isinitialized)
            {
                return;
            }
            try
            {
                var value = (ComboBox)sender;

                if (value.Items.Count == 0)
                {
                    return;
                }
                if (string.IsNullOrWhiteSpace(value.Text))
                {
                    return;
                }
                Block blockFromSelectedItem = (Block)value.SelectedItem;

                if (blockFromSelectedItem == null)
                {
                    return;
                }
                Settings.Default.userDownstreamCell = blockFromSelectedItem.Name;
                Settings.Default.userDownstreamDisplayMember = blockFromSelectedItem.BlockDisplayMember;
                Settings.Default.userDownStreamLibrary = blockFromSelectedItem.LibraryFilePath;

                Category category = this.FindCategoryFromBlockMemberDisplay(Settings.Default.userDownstreamDisplayMember, Settings.Default.userDownstreamCell);

                if (category == null)
                {
                    return;
                }
                PayItemUtility.DownstreamPayItem = this.FindPayItemFromCellNameAndCategory(category, Settings.Default.userDownstreamCell, Settings.Default.userDownstreamDisplayMember);
                Settings.Default.Save();
                this.PopulateActiveDownStreamCellImage();
            }
            catch (System.Exception fatalex)
            {
                Program.LogEx(fatalex);
            }
        }

        /// <summary>
        /// Enables the controls by spacing style.
        /// </summary>
        /// <param name="stylebox">The stylebox.</param>
        private void EnableControlsBySpacingStyle(ComboBox stylebox)
        {
            // Justification starts disabled and is enabled for Increment and Once. The spacing box
            // is disabled for Once and End Points.
            this.JustificationCell.IsEnabled = false;
            // SelectedIndex is compared with SpacingStyleName ordinals, which holds because
            // UpdateSpacingStyle lists the styles in enum order. With the two-item list, indexes 0
            // and 1 still mean Increment and Once.
            if (stylebox.SelectedIndex == (int)SpacingStyleName.INCREMENT || stylebox.SelectedIndex == (int)SpacingStyleName.ONCE)
            {
                this.JustificationCell.IsEnabled = true;
            }
            this.TextBoxSpacing.IsEnabled = true;
            if (stylebox.SelectedIndex == (int)SpacingStyleName.ONCE || stylebox.SelectedIndex == (int)SpacingStyleName.ENDPOINTS)
            {
                this.TextBoxSpacing.IsEnabled = false;
            }
        }

        /// <summary>
        /// Handles the LostFocus event of the SpacingStyle control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void SpacingStyle_LostFocus(object sender, RoutedEventArgs e)
        {
            // Runs on focus loss, so dependent controls update when the user leaves the combo
            // rather than on each selection.
            this.EnableControlsBySpacingStyle(this.SpacingStyleC3D);
            this.UpdateBufferDistancesIsEnabled();
        }

        /// <summary>
        /// Updates the buffer distances is enabled.
        /// </summary>
        private void UpdateBufferDistancesIsEnabled()
        {
            // Both buffer boxes are enabled unless SpacingStyle reports Once, End Points or vertex
            // spacing.
            this.BeginBufferDistance.IsEnabled = true;
            this.EndBufferDistance.IsEnabled = true;

            if (SpacingStyle.IsOnce || SpacingStyle.IsEndPoints || SpacingStyle.IsVertex)
            {
                this.BeginBufferDistance.IsEnabled = false;
                this.EndBufferDistance.IsEnabled = false;
            }
        }

        private void TextBoxUpstreamField_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each text change rebuilds the upstream preview, which reads the field from
            // Settings.Default.userUpstreamField rather than from the text box itself.
            this.PopulateActiveUpStreamCellImage();
        }

        private void TextBoxCenterField_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Rebuilds the center preview on each change of the center field text.
            this.PopulateActiveCenterCellImage();
        }

        private void TextBoxDownstreamField_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Rebuilds the downstream preview on each change of the downstream field text.
            this.PopulateActiveDownStreamCellImage();
        }

        private void TextBoxAngle_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void AngleType_LostFocus(object sender, RoutedEventArgs e)
        {
            // Angle entry is enabled only when the angle type text is exactly "Absolute". The same
            // rule runs on load and on focus loss.
            this.TextBoxAngle.IsEnabled = this.AngleType.Text == "Absolute";
        }

        private void AngleType_Loaded(object sender, RoutedEventArgs e)
        {
            this.TextBoxAngle.IsEnabled = this.AngleType.Text == "Absolute";
        }

        /// <summary>
        /// Returns Visible for any block, including null, so the selection handlers below always
        /// show the field label and text box.
        /// </summary>
        private Visibility FieldIsVisible(Block block)
        {
            return Visibility.Visible;
        }

        private void DropDownUpstreamCell_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The cast also accepts a null SelectedItem, which occurs while the combo is cleared.
            Visibility visibility = FieldIsVisible((Block)this.DropDownUpstreamCell.SelectedItem);
            this.LabelUpstreamField.Visibility = visibility;
            this.TextBoxUpstreamField.Visibility = visibility;
        }

        private void DropDownCenterCell_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Visibility visibility = FieldIsVisible((Block)this.DropDownCenterCell.SelectedItem);
            this.LabelCenterField.Visibility = visibility;
            this.TextBoxCenterField.Visibility = visibility;
        }

        private void DropDownDownstreamCell_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Visibility visibility = FieldIsVisible((Block)this.DropDownDownstreamCell.SelectedItem);
            this.LabelDownstreamField.Visibility = visibility;
            this.TextBoxDownstreamField.Visibility = visibility;
        }

        private void ButtonSelectEndPointDWG_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null)
            {
                return;
            }
            if (curveEntity == null)
            {
                return;
            }

            // The point read from the curve is stored twice: as formatted text in
            // Settings.userEndPoint and as a Point3d in EndPointC3D.Tag, which AddBlocksToDrawing
            // uses as the end point.
            Point3d startPoint = BlockGroupUtility.ReadPointFromCurve(curveEntity);

            string formattedEndPoint = BlockGroupUtility.FormatPointString(startPoint, selAlignment);
            PlaceBlockGroup.Properties.Settings.Default.userEndPoint = formattedEndPoint;

            EndPointC3D.Tag = startPoint;
        }

        private void ButtonSelectBeginPointDWG_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null)
            {
                return;
            }
            if (curveEntity == null)
            {
                return;
            }
            // Same as the end point button, storing the text in Settings.userBeginPoint and the
            // Point3d in BeginPointC3D.Tag for AddBlocksToDrawing.
            Point3d startPoint = BlockGroupUtility.ReadPointFromCurve(curveEntity);

            string formattedBeginPoint = BlockGroupUtility.FormatPointString(startPoint, selAlignment);

            PlaceBlockGroup.Properties.Settings.Default.userBeginPoint = formattedBeginPoint;

            BeginPointC3D.Tag = startPoint;
        }

        #endregion Property Handlers on Form

        #region Select Buttons

        private void CleanUpCurveEntity()
        {
            // The element ID, begin and end text and alignment are cleared even when no curve is
            // held. The curve itself is unhighlighted and disposed only when present.
            Settings.Default.userElementId = "";
            Settings.Default.userBeginPoint = "";
            Settings.Default.userEndPoint = "";
            selAlignment = null;
            if (curveEntity == null)
            {
                return;
            }
            curveEntity.Unhighlight();
            curveEntity.Dispose();
            curveEntity = null;
        }

        private void ButtonSelectEntityDWG_Click(object sender, RoutedEventArgs e)
        {
            //clean up
            CleanUpCurveEntity();
            Curve curveIO = null;
            var idText = string.Empty;
            // PromptUserForEntity fills the curve, the alignment and the element ID text through
            // ref parameters; a null curve means nothing usable was picked.
            BlockGroupUtility.PromptUserForEntity(ref curveIO, ref selAlignment, ref idText);
            if (curveIO == null)
            {
                return;
            }

            //set values
            curveEntity = curveIO;

            PlaceBlockGroup.Properties.Settings.Default.userElementId = idText;

            //start and end
            FormatPointFieldContent(selAlignment, curveEntity);
            // The tags default to the curve's ends, and the begin and end point buttons can
            // replace them later.
            BeginPointC3D.Tag = curveEntity.StartPoint;
            EndPointC3D.Tag = curveEntity.EndPoint;
        }

        private void FormatPointFieldContent(Alignment selAlignment, Curve curveEntity)
        {
            var beginPointText = string.Empty;
            var endPointText = string.Empty;

            // Alignments show stations. The format "00+##.##" puts a literal plus before the last
            // two integer digits and pads to at least four integer digits, so 1234.5 gives
            // "12+34.5" and 50.25 gives "00+50.25".
            if (selAlignment != null)
            {
                beginPointText = selAlignment.StartingStation.ToString("00+##.##");
                endPointText = selAlignment.EndingStation.ToString("00+##.##");
            }
            else
            {
                // Other curves show coordinates with up to two decimals and trailing zeros
                // dropped, so a start point at (12.5, 3, 0) shows as "(12.5, 3, 0)".
                beginPointText = string.Format("({0}, {1}, {2})", curveEntity.StartPoint.X.ToString("0.##"), curveEntity.StartPoint.Y.ToString("0.##"), curveEntity.StartPoint.Z.ToString("0.##"));
                endPointText = string.Format("({0}, {1}, {2})", curveEntity.EndPoint.X.ToString("0.##"), curveEntity.EndPoint.Y.ToString("0.##"), curveEntity.EndPoint.Z.ToString("0.##"));
            }
            PlaceBlockGroup.Properties.Settings.Default.userBeginPoint = beginPointText;
            PlaceBlockGroup.Properties.Settings.Default.userEndPoint = endPointText;
        }

        #endregion Select Buttons
    }
}
