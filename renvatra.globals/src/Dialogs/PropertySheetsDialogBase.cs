using System;
using System.Windows;
using System.Windows.Controls;
using RENVATRA.Controls;


namespace RENVATRA.Dialogs
{
   /// <summary>
   /// Defines a dialog that contains *.IPropertySheet classes as tabpages
   /// </summary>
   public abstract class PropertySheetsDialogBase : DialogBase
   {
      /// <summary>
      /// Hosts the given property sheets as tabs. It saves every displayed sheet on accept and
      /// reverts them on reject.
      /// </summary>
      private PropertySheetTabControl tabSheets;
      private readonly IPropertySheet[] propertySheets;

      #region Constructor

      /// <summary>
      /// Initialize an instance of PropertySheetsDialogBase by specifying the array of Property Sheets
      /// </summary>
      /// <param name="sheets">The array of Property Sheets</param>
      protected PropertySheetsDialogBase(IPropertySheet[] sheets) 
      {
         // The sheets array is kept as given, and PropertySheets returns this same array.
         if(sheets == null)
         {
            throw new ArgumentNullException("sheets");
         }

         propertySheets = sheets;

         this.tabSheets = new PropertySheetTabControl();
         // The handler is attached before the sheets are assigned, so a selection change raised by
         // that assignment is forwarded too.
         this.tabSheets.SelectionChanged += new SelectionChangedEventHandler(tabSheets_SelectionChanged);
         this.tabSheets.PropertySheets = sheets;
         this.Content = tabSheets;
      }

      #endregion

      #region Events

      /// <summary>
      /// Occurs when selction of sheet has changed
      /// </summary>
      public event SelectionChangedEventHandler SelectionChanged;

      #endregion

      #region Properties

      /// <summary>
      /// Gets the collection of Property Sheets
      /// </summary>
      public IPropertySheet[] PropertySheets
      {
         get { return propertySheets; }
      }

      /// <summary>
      /// Gets or sets the index of the currently selected Property Sheet
      /// </summary>
      public int SelectedPropertySheetIndex
      {
         get { return tabSheets.SelectedPropertySheet; }
         set { tabSheets.SelectedPropertySheet = value; }
      }

      /// <summary>
      /// Gets or sets the currently selected Property Sheet
      /// </summary>
      public IPropertySheet SelectedPropertySheet
      {
         // Indexes the constructor's array directly. An index outside it throws
         // IndexOutOfRangeException.
         get { return propertySheets[SelectedPropertySheetIndex]; }
         set
         {
            int index = propertySheets.IndexOf(value);
            tabSheets.SelectedPropertySheet = index;
         }
      }

      #endregion

      #region Handlers

      private void tabSheets_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         OnSelectionChanged(e);
      }

      #endregion

      #region Overrides

      /// <summary>
      /// Actively validate the Property Sheet before accepting and closing this dialog
      /// </summary>
      protected override void OnValidateDialog(ValidateDialogEventArgs e)
      {
         base.OnValidateDialog(e);
         // Only an accepting close is validated. Cancel and close skip sheet validation.
         if(e.DialogResult != true)
         {
            return;
         }

         // check if validation was cancelled
         if (e.Cancel == true)
         {
            return;
         }

         // Only the sheet currently selected is validated. The other displayed sheets are saved on
         // accept without a check.
         IPropertySheet propertySheet = this.SelectedPropertySheet;
         if (propertySheet.ValidateControl() == false)
         {
             e.Cancel = true;
         }
      }

      /// <summary>
      /// Show the dialog box as modal, saving property values if Ok is clicked
      /// </summary>
      protected override void OnAccept()
      {
         base.OnAccept();

         // save changed values
         foreach (IPropertySheet sheet in tabSheets.DisplayedPropertySheets)
         {
            sheet.SaveProperties();
         }
      }

      /// <summary>
      /// Hide the dialog box, restoring original property values
      /// </summary>
      protected override void OnReject()
      {
         base.OnReject();

         // revert changed values
         foreach (IPropertySheet sheet in tabSheets.DisplayedPropertySheets)
         {
            sheet.RevertProperties();
         }
      }

      /// <summary>
      /// Fire SelectionChanged event
      /// </summary>
      /// <param name="e">SelectionChangedEventArgs</param>
      protected virtual void OnSelectionChanged(SelectionChangedEventArgs e)
      {
         if (SelectionChanged != null)
         {
            SelectionChanged(this, e);
         }
      }

      #endregion
   }
}
