/*
 * Shows a package's content names as a row of tab buttons inside the template's PART_Panel and
 * keeps one of them selected. LoadPackage queries the names, RelistTabs builds one TabButton per
 * supported name and records it in radioDictionary, and TrySelectingName raises a cancellable
 * SelectedNameChanging before checking the tab and raising SelectedNameChanged. If the template
 * has not been applied yet, both the relisting and the requested selection are deferred and
 * replayed from OnApplyTemplate. When AllowReorder is set, dragging a tab shows a black insertion
 * bar between tabs. Dropping the tab moves it in the panel and calls MoveName on the content
 * package.
 */
#region Namespace and Usings

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.Controls.Utilities;
using LANROTOR.Data;
using LANROTOR.Data.Packages;
using DragDrop = System.Windows.DragDrop;
using DragEventArgs = System.Windows.DragEventArgs;

#endregion

namespace LANROTOR.Controls {

    #region Custom Attributes - TemplatePart

    // The template must supply a Panel named PART_Panel; OnApplyTemplate throws when it cannot be
    // found.
    [TemplatePart(Name="PART_Panel", Type=typeof (Panel))]

    #endregion

    public class ContentNamesTabs : ContentControl {

        #region Private Fields

        private Panel panel;
        protected IList<ContentName> names;
        private ContentName selectedName;
        private TabButton selectedRadio;
        /// <summary>
        /// Maps each listed name to its tab. CreateTab fills it, RelistTabs clears it, and
        /// GetRadioButton reads it to find the tab for a name.
        /// </summary>
        private Dictionary<ContentName, TabButton> radioDictionary = new Dictionary<ContentName, TabButton>();
        /// <summary>
        /// Set when RelistTabs runs before the panel exists, so that OnApplyTemplate rebuilds the
        /// tabs once the panel is found.
        /// </summary>
        protected bool relistTabsOnApplyTemplate;
        /// <summary>
        /// A selection requested before the template existed; OnApplyTemplate_TrySelectingName
        /// replays it and then clears it.
        /// </summary>
        private ContentName selectNameOnApplyTemplate;
        protected IPackage package;
        private IContentPackage contentPackage;
        private bool allowToggleOff;
        /// <summary>
        /// Whether the deferred selection should skip SelectedNameChanged; it is reset to false
        /// once the selection has been replayed.
        /// </summary>
        private bool suppressEventOnSelection;
        /// <summary>
        /// When true, radio_Checked ignores tabs being checked.
        /// </summary>
        private bool ignoreEvent;
        /// <summary>
        /// A black rectangle 4 pixels wide, inserted into the panel during a drag to mark where the
        /// dragged tab would land.
        /// </summary>
        private UIElement insertionPoint;
        /// <summary>
        /// Panel index where insertionPoint currently sits, or -1 while it is not shown.
        /// </summary>
        private int insertionIndex = -1;
        /// <summary>
        /// The tab on which the left button last went down, which becomes the drag candidate.
        /// </summary>
        private TabButton tab;
        private bool allowReorder;
        private bool allowSelectNull;

        #endregion

        #region Construction

        /// <summary>
        /// Points the default style key at this type, so the style and template defined for
        /// ContentNamesTabs are applied.
        /// </summary>
        static ContentNamesTabs() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (ContentNamesTabs), new FrameworkPropertyMetadata(typeof (ContentNamesTabs)));
        }

        /// <summary>
        /// GiveFeedback is hooked here so that DragHelper can reposition its drag visual while a
        /// drag started by this control is running.
        /// </summary>
        public ContentNamesTabs() {
            Focusable = false;
            GiveFeedback += this_GiveFeedback;
            var point = new Rectangle();
            point.Width = 4;
            point.Fill = Brushes.Black;
            insertionPoint = point;
        }

        #endregion

        #region Public Events

        public event SelectedNameChangingEventHandler SelectedNameChanging;
        public event EventHandler SelectedNameChanged;

        #endregion

        #region Public Properties

        public bool IsEmpty {
            get { return names == null || names.Count == 0; }
        }

        /// <summary>
        /// True once OnApplyTemplate has found the panel; until then, selections and relisting are
        /// deferred.
        /// </summary>
        public bool IsTemplateApplied {
            get { return panel != null; }
        }

        /// <summary>
        /// Setting goes through TrySelectingName, so it can be refused without notice: an
        /// unsupported name or a cancelled SelectedNameChanging leaves the selection as it was.
        /// </summary>
        public ContentName SelectedName {
            get { return selectedName; }
            set { TrySelectingName(value); }
        }

        public int TabCount {
            get {
                if(names == null) return 0;
                return names.Count;
            }
        }

        /// <summary>
        /// When true, unchecking the selected tab selects ContentName.Empty. When false, left
        /// clicks on the selected tab are swallowed, so the tab stays checked.
        /// </summary>
        public bool AllowToggleOff {
            get { return allowToggleOff; }
            set { allowToggleOff = value; }
        }

        public bool AllowReorder {
            get { return allowReorder; }
            set { allowReorder = value; }
        }

        /// <summary>
        /// Decides whether null counts as a supported name in IsContentNameSupported, which lets a
        /// null selection be accepted.
        /// </summary>
        public bool AllowSelectNull {
            get { return allowSelectNull; }
            set { allowSelectNull = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Compares Type with == and returns the first match. Returns null when either argument is
        /// null or when no name matches.
        /// </summary>
        public virtual ContentName FindFirstContentType(ContentType contentType, IList<ContentName> names) {
            if(contentType != null && names != null) {
                foreach(ContentName name in names)
                    if(name.Type == contentType)
                        return name;
            }
            return null;
        }

        /// <summary>
        /// GetNameToSelect prefers a name of the same type as the current selection and otherwise
        /// takes the first name. For example, if Text is selected and the names are [Music, Text],
        /// then Text is chosen.
        /// </summary>
        public void LoadPackage(IPackage package) {
            IList<ContentName> names = (package == null ? null : package.QueryContentNames());
            ContentName nameToSelect = GetNameToSelect(names);
            LoadPackage(package, nameToSelect, false);
        }

        public void LoadPackage(IPackage package, ContentName selectedContentName) {
            LoadPackage(package, selectedContentName, false);
        }

        /// <summary>
        /// Stores the package and its content-package form, which OnDrop uses to move names. It
        /// then rebuilds the tabs and selects selectedContentName.
        /// </summary>
        public virtual void LoadPackage(IPackage package, ContentName selectedContentName, bool suppressEventOnSelection) {
            this.package = package;
            contentPackage = package.ToContentPackage();
            IList<ContentName> names = (package == null ? null : package.QueryContentNames());
            LoadNames(names, selectedContentName, suppressEventOnSelection);
        }

        public bool TrySelectingName(ContentName name) {
            return TrySelectingName(name, true, false);
        }

        /// <summary>
        /// Returns true when the name is already selected (with ignoreIfSelected), when it is
        /// accepted, or when it is deferred until the template applies. Returns false when the name
        /// is unsupported or when a SelectedNameChanging handler cancels.
        /// </summary>
        public bool TrySelectingName(ContentName name, bool ignoreIfSelected, bool suppressEvent) {
            if(ignoreIfSelected && selectedName == name) return true;
            if(!IsContentNameSupported(name)) {
                return false;
            }
            else if(panel == null) {
                selectNameOnApplyTemplate = name;
                this.suppressEventOnSelection = suppressEvent;
                return true;
            }
            var args = new SelectedNameChangingEventArgs(selectedName, name);
            OnSelectedNameChanging(args);
            if(args.Cancel) {
                // The tab that was checked for the refused name is unchecked again; selectedName
                // keeps its old value.
                UnselectRadioButton(GetRadioButton(name));
                return false;
            }
            else {
                // The old tab is unchecked and its handler removed first, so only the currently
                // selected tab carries the Unchecked or PreviewMouseLeftButtonDown handler.
                UnselectContentNameInternal();
                selectedName = name;
                selectedRadio = GetRadioButton(name);
                if(selectedRadio != null) {
                    selectedRadio.IsChecked = true;
                    // With toggle-off allowed, unchecking this tab clears the selection; otherwise
                    // its left clicks are handled so that clicking cannot uncheck it.
                    if(allowToggleOff) {
                        selectedRadio.Unchecked += selectedRadio_Unchecked;
                    }
                    else {
                        selectedRadio.PreviewMouseLeftButtonDown += selectedRadio_PreviewMouseLeftButtonDown;
                    }
                }
                if(!suppressEvent) {
                    OnSelectedNameChanged(EventArgs.Empty);
                }
            }
            return true;
        }

        /// <summary>
        /// Reloads the same package and tries to reselect the current name.
        /// </summary>
        public void Refresh() {
            LoadPackage(package, selectedName);
        }

        #endregion

        #region Protected Properties

        protected Panel Panel {
            get { return panel; }
        }

        #endregion

        #region Template Methods

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            panel = Template.FindName("PART_Panel", this) as Panel;
            if(panel == null) throw new NullReferenceException();
            if(relistTabsOnApplyTemplate) {
                RelistTabs();
                relistTabsOnApplyTemplate = false;
            }
            // The pending selection is queued on the dispatcher through BeginInvokeSafe and
            // replayed by OnApplyTemplate_TrySelectingName.
            if(selectNameOnApplyTemplate != null)
                Dispatcher.BeginInvokeSafe(OnApplyTemplate_TrySelectingName);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Replays the deferred selection with ignoreIfSelected set to false. It then clears the
        /// pending state so the selection runs only once.
        /// </summary>
        private void OnApplyTemplate_TrySelectingName() {
            TrySelectingName(selectNameOnApplyTemplate, false, suppressEventOnSelection);
            selectNameOnApplyTemplate = null;
            suppressEventOnSelection = false;
        }

        /// <summary>
        /// Without a panel, this only sets the flag to rebuild later. Otherwise it rebuilds one tab
        /// per supported name in list order, and names that are not supported get no tab. It nulls
        /// selectedName without unchecking anything, so callers such as LoadNames select again
        /// afterwards.
        /// </summary>
        protected virtual void RelistTabs() {
            if(panel == null) {
                relistTabsOnApplyTemplate = true;
                return;
            }
            radioDictionary.Clear();
            panel.Children.Clear();
            if(names != null) {
                TabButton button;
                foreach(ContentName name in names) {
                    if(IsContentNameSupported(name)) {
                        button = CreateTab(name);
                        panel.Children.Add(button);
                    }
                }
            }
            selectedName = null;
        }

        /// <summary>
        /// Wires the tab for selection (Checked), for starting a drag (left button down, up and
        /// move) and as a drop target (DragOver). It then registers the tab in radioDictionary,
        /// whose Add throws if the same name appears twice in the list.
        /// </summary>
        protected TabButton CreateTab(ContentName name) {
            var button = new TabButton(name);
            button.Margin = new Thickness(0, 0, 1, 0);
            button.Checked += radio_Checked;
            button.PreviewMouseLeftButtonDown += tab_PreviewMouseLeftButtonDown;
            button.PreviewMouseLeftButtonUp += tab_PreviewMouseLeftButtonUp;
            button.DragOver += tab_DragOver;
            button.AllowDrop = true;
            radioDictionary.Add(name, button);
            return button;
        }

        protected virtual ContentName GetNameToSelect(IList<ContentName> names) {
            ContentName candidate = null;
            if(selectedName != null) candidate = FindFirstContentType(selectedName.Type, names);
            if(candidate == null && names != null && names.Count > 0) candidate = names[0];
            return candidate;
        }

        /// <summary>
        /// Passes ignoreIfSelected as false so that the selection is always applied to the freshly
        /// built tabs.
        /// </summary>
        protected void LoadNames(IList<ContentName> names, ContentName selectedName, bool suppressEventOnSelection) {
            this.names = names;
            RelistTabs();
            TrySelectingName(selectedName, false, suppressEventOnSelection);
        }

        #endregion

        #region Strongly Typed Event Dispatchers

        protected virtual void OnSelectedNameChanged(EventArgs e) {
            var handler = SelectedNameChanged;
            if(handler != null) handler(this, e);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// A tab the user checks goes through SelectedName and therefore through the cancellable
        /// path. When TrySelectingName checks a tab itself, selectedName is already set to that
        /// name, so this re-entry returns at once.
        /// </summary>
        private void radio_Checked(object sender, RoutedEventArgs e) {
            if(ignoreEvent) return;
            var button = sender as TabButton;
            if(button == null) return;
            SelectedName = button.ContentName;
        }

        /// <summary>
        /// Attached only to the selected tab when AllowToggleOff is on. It selects
        /// ContentName.Empty, which succeeds only if IsContentNameSupported accepts that name.
        /// </summary>
        private void selectedRadio_Unchecked(object sender, RoutedEventArgs e) {
            SelectedName = ContentName.Empty;
        }

        /// <summary>
        /// Unchecks the selected tab, detaches its handler and forgets both the name and the tab.
        /// </summary>
        protected void UnselectContentNameInternal() {
            UnselectRadioButton(selectedRadio);
            selectedName = null;
            selectedRadio = null;
        }

        /// <summary>
        /// Removes whichever handler matches the current allowToggleOff value, then unchecks the
        /// tab; a null tab is ignored.
        /// </summary>
        protected void UnselectRadioButton(TabButton selectedRadio) {
            if(selectedRadio != null) {
                if(allowToggleOff) {
                    selectedRadio.Unchecked -= selectedRadio_Unchecked;
                }
                else {
                    selectedRadio.PreviewMouseLeftButtonDown -= selectedRadio_PreviewMouseLeftButtonDown;
                }
                selectedRadio.IsChecked = false;
            }
        }

        /// <summary>
        /// Returns null for a null name or for a name that has no tab.
        /// </summary>
        private TabButton GetRadioButton(ContentName name) {
            if(name != null && radioDictionary.ContainsKey(name)) return radioDictionary[name];
            return null;
        }

        private void OnSelectedNameChanging(SelectedNameChangingEventArgs e) {
            var handler = SelectedNameChanging;
            if(handler != null) handler(this, e);
        }

        #endregion

        #region Virtual Methods

        /// <summary>
        /// Null is supported only when AllowSelectNull is set; any other name must be in the loaded
        /// list, as tested by Contains.
        /// </summary>
        protected virtual bool IsContentNameSupported(ContentName name) {
            if(name == null) return allowSelectNull;
            return names != null && names.Contains(name);
        }

        /// <summary>
        /// Marking the click handled keeps the button from reacting, so the selected tab stays
        /// checked.
        /// </summary>
        private void selectedRadio_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            e.Handled = true;
        }

        /// <summary>
        /// Arms drag detection, so the next mouse move over this tab starts a drag.
        /// </summary>
        private void tab_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            var button = sender as TabButton;
            if(button == null) return;
            tab = button;
            tab.PreviewMouseMove += tab_PreviewMouseMove;
        }

        /// <summary>
        /// Releasing the button without moving the mouse disarms the drag.
        /// </summary>
        private void tab_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            var button = sender as TabButton;
            if(button == null) return;
            button.PreviewMouseMove -= tab_PreviewMouseMove;
        }

        /// <summary>
        /// The handler removes itself first, so one press starts at most one drag. DoDragDrop
        /// blocks until the drag ends; after that, the drag visual and the insertion bar are
        /// cleared.
        /// </summary>
        private void tab_PreviewMouseMove(object sender, MouseEventArgs e) {
            var button = sender as TabButton;
            if(button == null) return;
            button.PreviewMouseMove -= tab_PreviewMouseMove;
            if(!allowReorder) return;
            DragHelper.BeginDrag(this, button);
            DragDrop.DoDragDrop(this, button, DragDropEffects.Move);
            DragHelper.FinishDrag();
            RemoveInsertionPoint();
        }

        private void this_GiveFeedback(object sender, GiveFeedbackEventArgs e) {
            DragHelper.OffsetDrag();
        }

        /// <summary>
        /// The target slot is the hovered tab's index, plus one when the pointer is in its right
        /// half. Because the bar itself takes a slot, any index past the bar is shifted down by
        /// one. For example, with children A, bar, B, C, hovering over the right half of B gives 3,
        /// which becomes 2, so the result is A, B, bar, C.
        /// </summary>
        private void tab_DragOver(object sender, DragEventArgs e) {
            var dropTarget = sender as TabButton;
            if(dropTarget == null) return;
            UIElementCollection children = Panel.Children;
            int index = children.IndexOf(dropTarget);
            if(GetDropAction(dropTarget) == DropAction.After) index++;
            if(insertionIndex >= 0 && insertionIndex < index) {
                --index;
            }
            if(insertionIndex != index) {
                children.Remove(insertionPoint);
                // Only drags that carry a TabButton show the bar; for any other drag, the index is
                // set to -1 and the bar stays removed.
                if(GetTabButton(e) == null) {
                    index = -1;
                }
                insertionIndex = index;
                // An index equal to the child count appends the bar after the last tab.
                if(index == children.Count) {
                    children.Add(insertionPoint);
                    return;
                }
                if(index >= 0) {
                    children.Insert(index, insertionPoint);
                    return;
                }
            }
        }

        protected override void OnDragLeave(DragEventArgs e) {
            base.OnDragLeave(e);
        }

        /// <summary>
        /// A drop with no bar showing just selects the dragged tab. Otherwise, the bar's index is
        /// converted to a position in the list without the bar. For example, with children A, B, C,
        /// bar and A being dragged: the bar is at 3, which becomes 2, giving B, C, A and
        /// MoveName(0, 2). An unchanged position just selects the tab.
        /// </summary>
        protected override void OnDrop(DragEventArgs e) {
            base.OnDrop(e);
            UIElementCollection children = Panel.Children;
            TabButton dragData = GetTabButton(e);
            // Ignores drops whose data is not one of this control's own tabs.
            if(!children.Contains(dragData)) return;
            if(!children.Contains(insertionPoint)) {
                dragData.IsChecked = true;
                return;
            }
            // This local shadows the field; the field is reset by RemoveInsertionPoint after
            // DoDragDrop returns.
            int insertionIndex = children.IndexOf(insertionPoint);
            children.Remove(insertionPoint);
            int dragIndex = children.IndexOf(dragData);
            if(dragIndex < insertionIndex) --insertionIndex;
            if(dragIndex == insertionIndex) {
                dragData.IsChecked = true;
                return;
            }
            children.Remove(dragData);
            children.Insert(insertionIndex, dragData);
            contentPackage.MoveName(dragIndex, insertionIndex);
        }

        /// <summary>
        /// Scans every format in the drag data and returns the first object that is a TabButton, or
        /// null if there is none.
        /// </summary>
        public static TabButton GetTabButton(DragEventArgs e) {
            foreach(string format in e.Data.GetFormats()) {
                var data = e.Data.GetData(format);
                if(data is TabButton) return (TabButton)data;
            }
            return null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Takes the bar out of the panel if it is there and marks it as not shown.
        /// </summary>
        private void RemoveInsertionPoint() {
            UIElementCollection children = Panel.Children;
            if(children.Contains(insertionPoint)) children.Remove(insertionPoint);
            insertionIndex = -1;
        }

        /// <summary>
        /// Splits the tab at half its width. With a width of 80, X = 30 gives Before and X = 40
        /// gives After.
        /// </summary>
        private DropAction GetDropAction(TabButton dropTarget) {
            Point mousePosition = MouseUtilities.GetMousePosition(dropTarget);
            double width = dropTarget.ActualWidth;
            if(mousePosition.X < width/2) return DropAction.Before;
            return DropAction.After;
        }

        #endregion

    }

    /// <summary>
    /// Setting Cancel in a SelectedNameChanging handler makes TrySelectingName keep OldName and
    /// return false.
    /// </summary>
    public class SelectedNameChangingEventArgs:CancelEventArgs {

        public SelectedNameChangingEventArgs(ContentName oldName, ContentName newName) {
            OldName = oldName;
            NewName = newName;
        }

        public ContentName OldName { get; private set; }
        public ContentName NewName { get; private set; }

    }

}
