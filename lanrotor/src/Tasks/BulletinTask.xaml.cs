/*
 * Screen task that previews the open service as a bulletin document and saves it to a file.
 * Entering the task ties it to the open service's paper settings and stylesheet and rebuilds the
 * preview. Later paper-setting changes reapply page geometry and music scale. The toolbar's
 * stylesheet, format and save events update or export. A node's context menu records that node in
 * contextNode, and every menu handler then writes its choice back to it. Leaving the task
 * unsubscribes from paper settings and saves the service.
 */
namespace LANROTOR.Tasks{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using RENVATRA.Controls;
    using LANROTOR.Controls;
    using LANROTOR.Data;
    using LANROTOR.Data.Packages;

    /// <summary>Provides the bulletin document for printing or reading on screen.</summary>
    public sealed partial class BulletinTask: PlanServiceTaskBase {
        /// <summary>
        /// Divisor for automatic music scaling: a content width of 6.5 gives a scale of 1.3.
        /// </summary>
        private const double MAX_MUSIC_WIDTH = 5.0;

        #region monitored objects
        /// <summary>
        /// Service element under the most recent node context request; every context-menu handler
        /// reads it, and null makes viewer_ContextMenuOpening cancel the menu.
        /// </summary>
        LANROTOR.Data.ServiceElement contextNode;
        /// <summary>
        /// Paper settings captured in OnEnterTask when a service is open; they stay assigned after
        /// exit, but the change handler is removed there.
        /// </summary>
        RENVATRA.Documents.PaperSettings paperSettings;
        #endregion

        /// <summary>
        /// Created once and handed out by Toolbar, so its event subscriptions in the constructor
        /// last for the task's lifetime.
        /// </summary>
        private LANROTOR.Controls.BulletinTask.BulletinTaskToolbar toolbar = new LANROTOR.Controls.BulletinTask.BulletinTaskToolbar();

        #region properties

        public override UIElement Toolbar {
            get { return this.toolbar; }
        }
        #endregion

        #region constructor
        public BulletinTask() {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(this.BulletinTask_Loaded);
            // The psalm tone menu is filled only here, so it lists the system module's tones as
            // they are at construction.
            this.RelistPsalmTones();
            this.toolbar.StylesheetChanged += new RoutedEventHandler(toolbar_StylesheetChanged);
            this.toolbar.SaveClicked += new RoutedEventHandler(toolbar_SaveClicked);
            // Any format change rebuilds the whole preview, unlike a stylesheet change, which only
            // retargets the style provider.
            this.toolbar.FormatChanged += delegate { this.UpdatePreview(); };
        }
        #endregion

        #region DocumentTaskBase overrides
        protected override void OnEnterTask() {
            base.OnEnterTask();

            var service = LANROTOR.App.Instance.OpenService;
            this.toolbar.SelectedStylesheet = (service == null) ? null : service.Settings.Stylesheet;
            if (null != service) {
                // Bulletin layout turns one-stanza-per-system off for the open service on every
                // entry, and the save in OnExitTask persists that.
                service.Settings.OneStanzaPerSystem = false;
                this.paperSettings = service.Settings.PaperSettings;
                this.paperSettings.PropertyChanged += this.paperSettings_PropertyChanged;
                // Page width, margins and music scale are applied before UpdatePreview loads the
                // document.
                this.ApplyPaperSettings();
            }
            this.UpdatePreview();
            // With no service open, the provider's styles are cleared.
            this.styleProvider.Stylesheet = (service == null) ? null : service.Settings.Stylesheet.Values;

            // Restores the application-wide selection in the viewer; viewer_SelectedNodeChanged
            // pushes viewer selections back the other way.
            this.viewer.SelectedNode = LANROTOR.App.Instance.SelectedElement;
        }

        /// <summary>
        /// Clearing the viewer and unsubscribing first keeps later paper setting changes from
        /// reaching this task once it is left; the open service, if any, is then saved on every exit.
        /// </summary>
        protected override void OnExitTask() {
            base.OnExitTask();
            this.viewer.Clear();
            if (null != this.paperSettings) {
                this.paperSettings.PropertyChanged -= this.paperSettings_PropertyChanged;
            }
            if (null != LANROTOR.App.Instance.OpenService) {
                LANROTOR.App.Instance.OpenService.Save();
            }
        }
        #endregion

        #region event handlers
        void BulletinTask_Loaded(object sender, RoutedEventArgs e) {
        }

        void viewer_SelectedNodeChanged(object sender, EventArgs e) {
            // Nodes that are not service elements cast to null, clearing both the toolbar's and
            // the application's selection.
            this.toolbar.SelectedElement = this.viewer.SelectedNode as LANROTOR.Data.ServiceElement;
            LANROTOR.App.Instance.SelectedElement = this.toolbar.SelectedElement;
        }

        /// <summary>
        /// Rebuilds the whole preview. The style provider is refreshed before the document nodes
        /// are loaded so the new layout picks up current styles. The wait cursor is reset in
        /// finally, so a failed load does not leave it stuck. With no service open, nothing is loaded.
        /// </summary>
        private void UpdatePreview() {
            if (null == this.viewer || null == LANROTOR.App.Instance.OpenService) return;

            Mouse.OverrideCursor = Cursors.Wait;
            try {
                this.styleProvider.Refresh();
                // The representation is switched to Bulletin before the nodes are fetched, so the
                // nodes come back in bulletin form.
                LANROTOR.App.Instance.OpenService.SetServiceFormatRepresentation(ServiceFormatRepresentation.Bulletin);
                var root = LANROTOR.App.Instance.OpenService.GetLiveDocumentNodes(true);
                this.viewer.LoadDocument(root);
            }

            finally {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Stores the toolbar's choice on the open service, if any, and hands its values to the
        /// style provider; a null stylesheet gives the provider null.
        /// </summary>
        void toolbar_StylesheetChanged(object sender, RoutedEventArgs e) {
            var newStylesheet = this.toolbar.SelectedStylesheet;
            var service = LANROTOR.App.Instance.OpenService;
            if (null != service) {
                service.Settings.Stylesheet = newStylesheet;
            }
            var values = (null == newStylesheet) ? null : newStylesheet.Values;
            this.styleProvider.Stylesheet = values;
        }
        #endregion

        /// <summary>
        /// Any property change, whatever its name, reapplies all paper settings; the document
        /// itself is not reloaded here.
        /// </summary>
        private void paperSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            this.ApplyPaperSettings();
        }

        /// <summary>
        /// Requires paperSettings to be assigned, which happens only on entry with an open service.
        /// With auto scaling, width decides the scale; otherwise the stored MusicScale is returned.
        /// </summary>
        public double GetMusicScale() {
            if (this.paperSettings.AutoScaleMusic) {
                return this.paperSettings.ContentWidth / MAX_MUSIC_WIDTH;
            }
            return this.paperSettings.MusicScale;
        }

        private void ApplyPaperSettings() {
            this.styleProvider.MusicScale = this.GetMusicScale();
            // Margins are multiplied by points per inch, so at 96 per inch a 0.5 margin becomes
            // 48.
            this.viewer.PageMargins = new Thickness(paperSettings.Margins.Left * RENVATRA.Units.WpfPointsPerInch, paperSettings.Margins.Top * RENVATRA.Units.WpfPointsPerInch, paperSettings.Margins.Right * RENVATRA.Units.WpfPointsPerInch, paperSettings.Margins.Bottom * RENVATRA.Units.WpfPointsPerInch);
            var fullWidth = this.paperSettings.Size.Width * RENVATRA.Units.WpfPointsPerInch;
            // A folded sheet yields pages half its width: 11 × 96 = 1056 becomes 528.
            if (this.paperSettings.IsFolded) {
                fullWidth = fullWidth / 2;
            }
            this.viewer.PageWidth = fullWidth;

        }

        void toolbar_SaveClicked(object sender, RoutedEventArgs e) {
            // Export goes through AuthorizeExport, which receives _Save as the action and the open
            // service as the content.
            LANROTOR.App.Instance.AuthorizeExport(this._Save, LANROTOR.App.Instance.OpenService);
        }

        private void _Save(LANROTOR.Data.IContent content) {
            var filters = RENVATRA.Dialogs.Filters.FlowDocumentFilter;
            filters.Add("LANROTOR Data File", "lsbx");
            // The flow-document filters gain the data-file type, and the file name is proposed
            // from the open service.
            var dlg = new RENVATRA.Dialogs.CommonDialog { Filter = filters, FileName = LANROTOR.App.Instance.GetSuggestedFilenameForOpenService() };
            dlg.ShowSave(LANROTOR.App.Instance.Window, fileName => {
                this.SaveBulletin(fileName);
            });
        }

        private void SaveBulletin(string fileName) {
            // The comparison is exact and case-sensitive, so ".LSBX" or a name without extension
            // goes to the document branch.
            if (Path.GetExtension(fileName).Equals(".lsbx")) {
                LANROTOR.App.Instance.Export(fileName, LANROTOR.App.Instance.OpenService);
            }
            else {
                // Saves a clone of the shown document, together with the selected stylesheet and
                // the service's paper settings; the service's name is the document's title.
                this.viewer.Document.Clone().Save(fileName, this.toolbar.SelectedStylesheet.Values, LANROTOR.App.Instance.OpenService.Settings.PaperSettings,
                    new RENVATRA.Documents.DocumentInfo { title = LANROTOR.App.Instance.OpenService.Name });
            }
        }

        void viewer_XamlChanged(object sender, EventArgs e) {
            // Re-evaluated on each content change; an open service is needed here.
            this.viewer.IsContentCopyrighted = LANROTOR.App.Instance.OpenService.IsCopyrighted();
        }

        private void RelistPsalmTones() {
            this.miPsalmTones.Items.Clear();
            // The empty tone comes first, so the user can pick no tone.
            this.miPsalmTones.Items.Add(this.CreateMenuItem(LANROTOR.Data.PsalmTone.Empty));
            foreach (var item in LANROTOR.Globals.SystemModule.PsalmTones) {
                this.miPsalmTones.Items.Add(this.CreateMenuItem(item));
            }
        }

        private MenuItem CreateMenuItem(LANROTOR.Data.PsalmTone psalmTone) {
            var item = new MenuItem();
            item.Header = new PsalmToneTemplate(psalmTone);
            // The tone travels in Tag: miPsalmTone_Checked reads it, and viewer_NodeContextMenu
            // compares it to tick the current tone.
            item.Tag = psalmTone;
            item.IsCheckable = true;
            item.Checked += new RoutedEventHandler(miPsalmTone_Checked);
            return item;
        }

        void viewer_NodeContextMenu(object sender, LiveDocumentViewerEventArgs e) {
            this.contextNode = e.Node as LANROTOR.Data.ServiceElement;
            // Non-service nodes leave contextNode null, which makes viewer_ContextMenuOpening
            // cancel the menu.
            if (null == this.contextNode) return;

            var package = this.contextNode.SelectedPackage;
            var baseOb = (null == package) ? null : package.Package;
            var contentPackage = baseOb.ToContentPackage();
            // The previous node's content names must be removed before the current node's are
            // inserted after miTitle.
            this.RemoveContentNamesFromMenu();
            this.ListContentNamesInMenu(baseOb, this.contextNode.GetActualContentName());

            // Chant items appear only for chantable elements.
            if ((this.contextNode != null) && (this.contextNode.IsChantable)) {
                this.chantSeparator.Visibility = System.Windows.Visibility.Visible;
                this.miPsalmTones.Visibility = System.Windows.Visibility.Visible;
                this.miChantLines.Visibility = System.Windows.Visibility.Visible;
            }

            else {
                this.chantSeparator.Visibility = System.Windows.Visibility.Collapsed;
                this.miPsalmTones.Visibility = System.Windows.Visibility.Collapsed;
                this.miChantLines.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (contentPackage != null && contentPackage.AllowsEditingStanzas) {
                this.miEditStanzas.Visibility = System.Windows.Visibility.Visible;
            }
            else {
                this.miEditStanzas.Visibility = System.Windows.Visibility.Collapsed;
            }
            // A null HideCaption counts as shown. Setting IsChecked can raise Checked or
            // Unchecked, whose handlers write HideCaption back.
            this.miTitle.IsChecked = !(this.contextNode.HideCaption ?? false);

            if (null != this.contextNode) {
                for (int i = 0; i < this.miPsalmTones.Items.Count; i++) {
                    var item = this.miPsalmTones.Items[i] as MenuItem;
                    // Each item's Tag is compared with the node's tone, so only the matching tone
                    // ends up checked.
                    item.IsChecked = item.Tag.Equals(this.contextNode.PsalmTone);
                }
                // A null IncludeChantPointing counts as off.
                this.miChantLines.IsChecked = this.contextNode.IncludeChantPointing == true;
            }
        }

        /// <summary>
        /// Removes every item between miTitle and miEditStanzas. The end index is re-read each pass
        /// because it shifts down. With title at 3 and edit at 6, indices 4 and 5 go.
        /// </summary>
        private void RemoveContentNamesFromMenu() {
            var i = this.contextMenu.Items.IndexOf(this.miTitle) + 1;
            while (i < this.contextMenu.Items.IndexOf(this.miEditStanzas)) {
                this.contextMenu.Items.RemoveAt(i);
            }
        }

        /// <summary>
        /// Inserts, right after miTitle and in query order, one checkable item per content name
        /// that has visual content. The name equal to the element's actual content name is
        /// pre-checked. A null package adds nothing.
        /// </summary>
        private void ListContentNamesInMenu(LANROTOR.Data.Packages.IPackage package, LANROTOR.Data.ContentName selectedContentName) {
            if (null != package) {
                var hasAny = false;
                var i = this.contextMenu.Items.IndexOf(this.miTitle);
                var names = package.QueryContentNames();
                foreach (var name in from c in names where c.Format.HasVisualContent select c) {
                    hasAny = true;
                    var item = new MenuItem();
                    item.Header = name.Name;
                    item.Icon = new Image { Height = 14, Source = name.Image };
                    item.Tag = name;
                    item.IsCheckable = true;
                    if (name.Equals(selectedContentName)) {
                        item.IsChecked = true;
                    }
                    // Pre-incrementing puts the first item at title + 1 and each next one below
                    // it, keeping query order.
                    this.contextMenu.Items.Insert(++i, item);
                    // Handlers are attached after the pre-check, so ticking the current name does
                    // not fire miContentName_Checked.
                    item.Checked += new RoutedEventHandler(miContentName_Checked);
                    item.Unchecked += new RoutedEventHandler(miContentName_Unchecked);
                }
                // Without any visual content names, the title toggle and its separator are hidden
                // too.
                if (hasAny) {
                    this.titleSeparator.Visibility = System.Windows.Visibility.Visible;
                    this.miTitle.Visibility = System.Windows.Visibility.Visible;
                }
                else {
                    this.titleSeparator.Visibility = System.Windows.Visibility.Collapsed;
                    this.miTitle.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        private void miCopy_Click(object sender, RoutedEventArgs e) {
            LANROTOR.App.Instance.Copy(this.contextNode);
        }

        private void miTitle_Checked(object sender, RoutedEventArgs e) {
            if (null != this.contextNode) {
                this.contextNode.HideCaption = false;
            }
        }

        private void miTitle_Unchecked(object sender, RoutedEventArgs e) {
            if (null != this.contextNode) {
                this.contextNode.HideCaption = true;
            }
        }

        private void miContentName_Checked(object sender, RoutedEventArgs e) {
            var item = sender as MenuItem;
            if (null == item) return;
            var cn = item.Tag as LANROTOR.Data.ContentName;
            if ((null == cn) || (null == this.contextNode)) return;
            // Each name item checks independently; checking one assigns it, but the other items
            // are not unchecked here.
            this.contextNode.SelectedContentName = cn;
        }

        private void miContentName_Unchecked(object sender, RoutedEventArgs e) {
            if (null == this.contextNode) return;
            // Unchecking clears the element's selection to ContentName.Empty rather than falling
            // back to another name.
            this.contextNode.SelectedContentName = LANROTOR.Data.ContentName.Empty;
        }

        private void miEditStanzas_Click(object sender, RoutedEventArgs e) {
            if (null != this.contextNode) {
                // Stanza editing works on the element's ActualSelectedPackage through the toolbar.
                this.toolbar.EditStanzas(this.contextNode.ActualSelectedPackage);
            }
        }

        private void miPsalmTone_Checked(object sender, RoutedEventArgs e) {
            var mi = sender as MenuItem;
            if (null == mi) return;
            var pt = mi.Tag as LANROTOR.Data.PsalmTone;
            if ((null == pt) || (null == this.contextNode)) return;
            // Tones have no Unchecked handler, so unchecking a tone leaves the element's tone as
            // it was.
            this.contextNode.PsalmTone = pt;
        }

        private void miChantLines_Checked(object sender, RoutedEventArgs e) {
            if (null == this.contextNode) return;
            this.contextNode.IncludeChantPointing = true;
        }

        private void miChantLines_Unchecked(object sender, RoutedEventArgs e) {
            if (null == this.contextNode) return;
            this.contextNode.IncludeChantPointing = false;
        }

        void viewer_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
            // Marking the event handled keeps the menu closed when the last node request did not
            // give a service element.
            if (null == this.contextNode) {
                e.Handled = true;
            }
        }
    }
}
