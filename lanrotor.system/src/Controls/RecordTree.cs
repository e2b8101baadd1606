using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;
using System.Windows.Threading;
using RENVATRA.Controls;

namespace LANROTOR.Controls
{
    /// <summary>
    /// Represents a TreeView and provides methods specifically for editing studio data.
    /// </summary>
    public class RecordTree
        : RENVATRA.Controls.TreeView4
    {
        #region Fields (3) 

        /// <summary>
        /// Stores the value of <see cref="Recordset"/>.
        /// </summary>
        private LANROTOR.Data.IModuleRecordset recordset;

        /// <summary>
        /// Set around recordset.Append() in AppendNew so the RecordsetChanged raised by that append
        /// does not trigger a full Relist, which would rebuild the tree and lose the node being
        /// created and selected.
        /// </summary>
        private bool recordChangeHandled;
        /// <summary>
        /// Set while SaveOrderOfNodes writes Position values, so the AfterFieldChanged "position"
        /// notifications it causes do not move nodes the tree has just ordered itself.
        /// </summary>
        private bool ignorePositionChange;

        #endregion Fields 

        #region Events and Delegates (2) 

        /// <summary>
        /// Represents a method that will handle any event that indicates a change to a specific record as a whole.
        /// </summary>             
        /// <param name="sender">
        /// The value being passed as the sender parameter is specific to the event
        /// being raised, but typical sender parameters include the object calling
        /// the method and a null reference (Nothing in Visual Basic) for static
        /// methods.
        /// </param>             
        /// <param name="e">
        /// The value being passed as the e parameter is specific to the event being
        /// raised, and is either an instance of EventArgs or an object derived from
        /// it. Many events are associated with event-specific data, which, if
        /// present, are accessible through the properties of the derived class.
        /// </param>
        public event RecordSelectingEventHandler RecordSelecting;

        /// <summary>
        /// Represents a method that will handle any event that indicates a change to a specific record as a whole.
        /// </summary>             
        /// <param name="sender">
        /// The value being passed as the sender parameter is specific to the event
        /// being raised, but typical sender parameters include the object calling
        /// the method and a null reference (Nothing in Visual Basic) for static
        /// methods.
        /// </param>             
        /// <param name="e">
        /// The value being passed as the e parameter is specific to the event being
        /// raised, and is either an instance of EventArgs or an object derived from
        /// it. Many events are associated with event-specific data, which, if
        /// present, are accessible through the properties of the derived class.
        /// </param>
        public event RecordTreeEventHandler RecordSelected;

        #endregion Events and Delegates 

        #region Constructors (1) 

        /// <summary>
        /// Initializes a new <see cref="RecordTree"/> instance.
        /// </summary>
        public RecordTree()
        {
            // Label editing and drag reordering are turned on here; renames and moves are written
            // back to the records by the overrides below.
            AllowLabelEdit = true;
            AllowReorder = true;
            EntireNodeToggles = false;
        }

        #endregion Constructors 

        #region Properties (2) 

        /// <summary>
        /// Gets or sets the <see cref="IModuleRecordset"/> displayed as a collection of nodes in this tree.
        /// </summary>
        /// <value>A <see cref="IModuleRecordset"/>.</value>
        public LANROTOR.Data.IModuleRecordset Recordset
        {
            get { return recordset; }
            set { SetRecordset(value); }
        }

        /// <summary>
        /// Gets or sets the selected <see cref="IModuleRecord"/>.
        /// </summary>
        /// <value>An <see cref="IModuleRecord"/> value.</value>
        public LANROTOR.Data.IModuleRecord SelectedRecord
        {
            // A selected category node yields null here unless its Tag is also an IModuleRecord,
            // since the cast uses "as".
            get { RENVATRA.Controls.ITreeNode node = this.SelectedNode; return (node == null) ? null : node.Tag as LANROTOR.Data.IModuleRecord; }
            // Selecting a record that has no node sets SelectedNode to whatever FindValue returns
            // for a missing value.
            set { this.SelectedNode = FindRecord(value); }
        }

        #endregion Properties 

        #region Methods (21) 

        // Public Methods (19) 

        /// <summary>
        /// Sets the <see cref="IModuleRecordset"/> this <b>RecordTree</b> displays.
        /// </summary>
        /// <param name="value">An <see cref="IModuleRecordset"/>.</param>
        public void SetRecordset(LANROTOR.Data.IModuleRecordset value)
        {
            this.SetRecordset(value, null);
        }

        /// <summary>
        /// Sets the <see cref="IModuleRecordset"/> this <b>RecordTree</b> displays.
        /// </summary>
        /// <param name="value">An <see cref="IModuleRecordset"/> containing
        /// <see cref="IModuleRecord"/> objects.</param>
        /// <param name="e">A <see cref="RENVATRA.Controls.ProgressedMethodArgs"/> to track or cancel
        /// the method's progress.</param>
        public void SetRecordset(LANROTOR.Data.IModuleRecordset value, RENVATRA.Controls.ProgressedMethodArgs e)
        {
            // if the recordset is the same as existing recordset
            if (recordset == value)
            {
                // never mind
                return;
            }
            // unless the recordset is empty
            else if (recordset != null)
            {
                // stop handling the events of the recordset
                recordset.RecordsetChanged -= recordset_RecordsetChanged;
                // Unsubscribing before the field is replaced keeps the old recordset from calling
                // back into this tree and from holding it alive.
                recordset.RecordImported -= recordset_RecordImported;
            }
            // set recordset
            recordset = value;
            // if the recordset is not empty
            if (recordset != null)
            {
                // handle the events of the recordset
                recordset.RecordsetChanged += recordset_RecordsetChanged;
                recordset.RecordImported += recordset_RecordImported;
            }
            // populate tree with new recordset's contents
            this.Relist(e);
        }

        /// <summary>
        /// Clears all <see cref="TreeView4.Nodes"/> and repopulates them.
        /// </summary>
        public void Relist()
        {
            this.Relist(null);
        }

        /// <summary>
        /// Clears all <see cref="TreeView4.Nodes"/> and repopulates them.
        /// </summary>
        /// <param name="e">A <see cref="RENVATRA.Controls.ProgressedMethodArgs"/> to track or cancel the method's progress.</param>
        public void Relist(RENVATRA.Controls.ProgressedMethodArgs e)
        {
            // With no recordset the tree gets an empty collection instead of null, so code that
            // walks Nodes never sees null.
            RENVATRA.Controls.ITreeNodeCollection nodes = (this.recordset == null) ? new RENVATRA.Controls.TreeNodeCollection() : this.recordset.ToNodes();
            this.Nodes = nodes;
            base.ScrollToTop();
            // RecordSelected is raised with a null node and record and the during-set-nodes flag
            // set, so listeners clear their view after every relist.
            OnRecordSelected(new RecordTreeEventArgs(null, null, true));
        }

        /// <summary>
        /// Creates a node to hold a brand new blank <see cref="IModuleRecord"/> and selects it.
        /// </summary>
        public RENVATRA.Controls.ITreeNode AppendNew()
        {
            return AppendNew(true);
        }

        /// <summary>
        /// Creates a node to hold a brand new blank <see cref="IModuleRecord"/> and selects it.
        /// </summary>
        public RENVATRA.Controls.ITreeNode AppendNew(bool editLabel)
        {
            if (editLabel)
            {
                // The handler removes itself after its first run, so only the selection made by
                // this append starts a label edit.
                this.AfterSelect += recordTree_AfterSelectNewNode;
            }
            recordChangeHandled = true;
            // Throws if no recordset is set, because recordset is used without a null check.
            RENVATRA.Controls.ITreeNode node = AppendNew((LANROTOR.Data.IModuleRecord)recordset.Append());
            recordChangeHandled = false;
            return node;
        }

        /// <summary>
        /// Creates a node to hold the specified new blank <see cref="IModuleRecord"/> and selects it.
        /// </summary>
        public RENVATRA.Controls.ITreeNode AppendNew(LANROTOR.Data.IModuleRecord record)
        {
            // assume we will make a blank child AFTER ALL sibling top-level nodes
            RENVATRA.Controls.ITreeNode selected;
            // Defaults: with nothing selected, the new node goes at the end of the top level,
            // uncategorized.
            RENVATRA.Controls.ITreeNodeCollection siblings = this.Nodes;
            int index = siblings.Count;
            selected = this.SelectedNode;
            // show that we are clearly uncategorized
            LANROTOR.Data.Category category = null;
            // if any node was selected
            if (selected != null)
            {
                // if the selected node represents a category
                if (selected.Tag is LANROTOR.Data.Category)
                {
                    // make new a child after selection
                    category = (LANROTOR.Data.Category)selected.Tag;
                    siblings = selected.Nodes;
                    // A selected category receives the new record as its last child.
                    index = siblings.Count;
                    // if the selected node represents a record
                }
                else if (selected.Tag is LANROTOR.Data.IModuleRecord)
                {
                    // assume it is categorized
                    category = ((LANROTOR.Data.IModuleRecord)selected.Tag).Category;
                    // A top-level record keeps this.Nodes as its siblings; a nested record uses
                    // its parent's children.
                    if (selected.Parent != null)
                    {
                        siblings = selected.Parent.Nodes;
                    }
                    // append new sibling after selected
                    index = siblings.IndexOf(selected) + 1;
                }
            }
            // Category is set before the node is built so a node built from the record reflects
            // its category.
            record.Category = category;
            RENVATRA.Controls.ITreeNode created = this.Append(siblings, index, record);
            this.SelectedNode = created;
            return created;
        }

        /// <summary>
        /// Appends a brand new <see cref="LANROTOR.Data.Category"/>.
        /// </summary>
        public void NewCategory()
        {
            // if this is a recordset for record instances 
            if (recordset.HasStaticCategories)
            {
                // Records with static categories cannot gain categories, so the request is refused
                // with a message instead of an exception.
                System.Windows.MessageBox.Show("That action is not valid for the current IModuleRecordset.", "Cannot Change Categories", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }
            LANROTOR.Data.Category category = this.recordset.Module.Categories.Append();

            // fix the tableName, because this Module doesn't track it
            category.tableName = recordset.TableName;

            // The category is passed as an IModuleRecord, so Category must implement that
            // interface.
            RENVATRA.Controls.ITreeNode created = AppendNew(category);
            this.BeginEdit(created);
        }

        /// <summary>
        /// Appends a copy of the selected <see cref="IModuleRecord"/> under a new name.
        /// </summary>
        public void Duplicate()
        {
            LANROTOR.Data.IModuleRecord original = this.SelectedRecord;
            if (original != null)
            {
                LANROTOR.Data.IModuleRecord copy = original.Clone();
                // number starts at 2 because the first copy is named "Copy of X" without a number.
                bool existsAlready; int i; int number = 2;
                string name = "Copy of " + copy.Name;

                if (recordset != null)
                {

                    // check all records in the recordset
                    for (existsAlready = false, i = 0; (i < recordset.Count); i++)
                    {
                        // Name comparison is ordinal and case-sensitive, so "copy of x" does not
                        // clash with "Copy of X".
                        if (recordset[i].Name.Equals(name))
                        {
                            existsAlready = true;
                            break;
                        }
                    }
                    // while changed name already exists
                    while (existsAlready)
                    {
                        // Tries "Copy 2 of X", "Copy 3 of X" and so on until no record has that
                        // name; each try scans the whole recordset.
                        name = "Copy " + number.ToString() + " of " + copy.Name;
                        // check all records in the recordset
                        for (existsAlready = false, i = 0; (i < recordset.Count); i++)
                        {
                            if (recordset[i].Name.Equals(name))
                            {
                                existsAlready = true;
                                break;
                            }
                        }
                        if (existsAlready)
                        {
                            // try next number
                            number++;
                        }
                    }
                    copy.Name = name;
                }
                // Adding to the recordset before the node is created gives the tree node an
                // existing record to hold.
                recordset.Add(copy);
                AppendNew(copy);
            }
        }

        /// <summary>
        /// Indicates whether the user can create nodes as children of the specified node.
        /// </summary>
        /// <param name="node">A <see cref="ITreeNode"/>.</param>
        /// <returns><b>true</b> if the user can create nodes as children of the specified node;
        /// otherwise <b>false</b>.</returns>
        public override bool CanNodeHaveChildren(RENVATRA.Controls.ITreeNode node)
        {
            // Only category nodes accept children, so a record can never be dropped inside another
            // record.
            return (node.Tag is LANROTOR.Data.Category);
        }

        public RENVATRA.Controls.ITreeNode FindRecordWithText(string text)
        {
            // An empty prefix returns null instead of matching the first record, which
            // StartsWith("") would do.
            if (text.Length == 0)
            {
                return null;
            }
            return FindRecordWithTextRecursive(this.Nodes, text);
        }

        RENVATRA.Controls.ITreeNode Append(RENVATRA.Controls.ITreeNodeCollection nodes, LANROTOR.Data.IModuleRecord record)
        {
            return Append(nodes, nodes.Count, record);
        }

        RENVATRA.Controls.ITreeNode Append(RENVATRA.Controls.ITreeNodeCollection nodes, int index, LANROTOR.Data.IModuleRecord record)
        {
            RENVATRA.Controls.TreeNode node = new RENVATRA.Controls.TreeNode(record);
            // An index past the end appends, so callers can pass Count or more to mean "last".
            if (index >= nodes.Count)
            {
                nodes.Add(node);
            }
            else
            {
                nodes.Insert(index, node);
            }
            return node;
        }

        RENVATRA.Controls.ITreeNode FindRecord(LANROTOR.Data.IModuleRecord record)
        {
            return this.FindValue(record);
        }

        /// <summary>
        /// Raises the <see cref="RecordSelected"/> event.
        /// </summary>
        /// <param name="e">A <see cref="RecordTreeEventArgs"/> object that describes the event data.</param> 
        protected virtual void OnRecordSelected(RecordTreeEventArgs e)
        {
            RecordSelected?.Invoke(this, e);
        }

        void SaveOrderOfNodes(RENVATRA.Controls.ITreeNodeCollection nodes)
        {
            if (nodes == null)
            {
                return;
            }
            // Assigning Position below raises "position" field changes; the flag makes
            // RefreshPosition ignore them.
            ignorePositionChange = true;

            RENVATRA.Controls.ITreeNode node;
            LANROTOR.Data.IModuleRecord record;
            // for all nodes in collection
            for (int i = 0; (i < nodes.Count); i++)
            {
                // Position is the index within this sibling collection only, so each family is
                // numbered from 0.
                node = nodes[i];
                // get the record
                record = node.Tag as LANROTOR.Data.IModuleRecord;
                // Nodes whose Tag is not an IModuleRecord are skipped but still take an index,
                // leaving a gap in the numbering.
                if (record != null)
                {
                    // save the position
                    record.Position = i;
                }
            }

            ignorePositionChange = false;
        }

        /// <summary>
        /// Raises the <see cref="BeforeSelect"/> event.
        /// </summary>
        /// <param name="e">A <see cref="TreeView4CancelEventArgs"/> object that describes the
        /// event data.</param> 
        protected override void OnBeforeSelect(RENVATRA.Controls.TreeView4CancelEventArgs e)
        {
            // RecordSelecting runs before the base so a listener can veto the change, for example
            // to keep unsaved edits.
            RecordSelectingEventArgs rse = new RecordSelectingEventArgs(this.SelectedNode, e.Node);
            RecordSelecting?.Invoke(this, rse);
            if (rse.Cancel)
            {
                e.Cancel = true;
            }
            // The base is still called after a veto so it can see e.Cancel and keep the current
            // selection.
            base.OnBeforeSelect(e);
        }

        /// <summary>
        /// Raises the <see cref="AfterSelect"/> event.
        /// </summary>
        /// <param name="e">A <see cref="ITreeNodeChangedEventArgs"/> object that describes the
        /// event data.</param>
        protected override void OnAfterSelect(RENVATRA.Controls.ITreeNodeChangedEventArgs e)
        {
            base.OnAfterSelect(e);
            RENVATRA.Controls.ITreeNode node = this.SelectedNode;
            LANROTOR.Data.IModuleRecord record = null;
            // Category nodes report a null record so listeners do not open a category as if it
            // were an editable record.
            if ((node != null) && (!(node.Tag is LANROTOR.Data.Category)))
            {
                record = node.Tag as LANROTOR.Data.IModuleRecord;
            }
            OnRecordSelected(new RecordTreeEventArgs(node, record, e.SelectedDuringSetNodes));
        }

        /// <summary>
        /// Raises the <see cref="BeforeLabelEdit"/> event.
        /// </summary>
        /// <param name="e">A <see cref="BeforeNodeLabelEditEventArgs"/> object that contains the event data.</param> 
        protected override void OnBeforeLabelEdit(RENVATRA.Controls.BeforeNodeLabelEditEventArgs e)
        {
            if (e.Node != null)
            {
                // The editor starts from the bare name, because the node text may show more than
                // the name.
                if (e.Node.Tag is LANROTOR.Data.IModuleRecord)
                {
                    LANROTOR.Data.IModuleRecord record = (LANROTOR.Data.IModuleRecord)e.Node.Tag;
                    // show the name, not the full path
                    e.Label = record.Name;
                }
                else if (this.recordset.HasStaticCategories)
                {
                    // recordset is record instances
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="AfterLabelEdit"/> event.
        /// </summary>
        /// <param name="e">A <see cref="AfterNodeLabelEditEventArgs"/> object that contains the event data.</param> 
        protected override void OnAfterLabelEdit(RENVATRA.Controls.AfterNodeLabelEditEventArgs e)
        {
            // handle this internally
            LANROTOR.Data.IModuleRecord record = null;
            if (e.Node != null)
            {
                record = e.Node.Tag as LANROTOR.Data.IModuleRecord;
            }
            if (record != null)
            {
                // Setting Name raises a "name" field change, which also makes RefreshName update
                // the text.
                record.Name = e.Label;
                e.Node.Text = record.ToString();
                // Cancel stops the base tree from applying the raw label, since the text was
                // already set from the record.
                e.Cancel = true;
            }
            // do not call base, as it will call internal methods that rename the node
        }

        /// <summary>
        /// Raises the <see cref="BeforeDelete"/> event.
        /// </summary>
        /// <param name="e">A <see cref="TreeView4CancelEventArgs"/> object that contains the event data.</param> 
        protected override void OnBeforeDelete(RENVATRA.Controls.TreeView4CancelEventArgs e)
        {
            // The base gets the first chance to cancel or handle the delete; only an unhandled
            // delete asks the user.
            base.OnBeforeDelete(e);
            if (e.Cancel)
            {
                return;
            }
            if (e.Handled)
            {
                return;
            }

            // The cast throws if the node's Tag is not an IModuleRecord.
            LANROTOR.Data.IModuleRecord record = (LANROTOR.Data.IModuleRecord)e.Node.Tag;
            StringBuilder builder = new StringBuilder();
            builder.Append("The ");
            builder.Append(record.GetType().Name);
            builder.Append(" \"");
            builder.Append(record.ToString());
            builder.Append("\"");
            // CountAll counts all descendants, so a category that has nested categories reports
            // every record below it.
            int count = e.Node.Nodes.CountAll;
            if (count > 0)
            {
                builder.Append(" and the ");
                builder.Append(count);
                builder.Append(" records it contains");
            }
            builder.Append(" will be deleted permanently.");
            // Cancel is the default button, so pressing Enter keeps the data; any answer but OK
            // cancels.
            e.Cancel = (System.Windows.MessageBox.Show(builder.ToString(), "LANROTOR Editor - Delete " + record.GetType().Name, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.Cancel) != System.Windows.MessageBoxResult.OK);
        }

        /// <summary>
        /// Deletes the specified node and the records it holds.
        /// </summary>
        /// <param name="node">The <see cref="ITreeNode"/> to delete.</param> 
        protected override void DeleteNodeInternal(RENVATRA.Controls.ITreeNode node)
        {
            // The node is removed first, then every record in its subtree is deleted from the
            // data.
            base.DeleteNodeInternal(node);
            this.DeleteRecord(node);
        }

        void DeleteRecord(RENVATRA.Controls.ITreeNode node)
        {
            if (node == null)
            {
                return;
            }
            LANROTOR.Data.IModuleRecord record = node.Tag as LANROTOR.Data.IModuleRecord;
            if (record != null)
            {
                record.Delete();
            }

            // recursive
            foreach (RENVATRA.Controls.ITreeNode child in node.Nodes)
            {
                DeleteRecord(child);
            }
        }

        /// <summary>
        /// Raises the <see cref="OnDragReorder"/> event.
        /// </summary>
        /// <param name="e">A <see cref="CustomDragDrop4EventArgs"/> object that contains the event data.</param> 
        protected override void OnDragReorder(RENVATRA.Controls.CustomDragDrop4EventArgs e)
        {
            base.OnDragReorder(e);

            LANROTOR.Data.IModuleRecord record = e.DragNode.Tag as LANROTOR.Data.IModuleRecord;
            if (record == null)
            {
                return;
            }

            RENVATRA.Controls.ITreeNode parent = e.DragNode.Parent;
            // A node dropped at the top level gets Category.Empty; a parent that is not a category
            // gives null.
            LANROTOR.Data.Category category = (parent == null) ? LANROTOR.Data.Category.Empty : parent.Tag as LANROTOR.Data.Category;
            record.Category = category;
        }

        RENVATRA.Controls.ITreeNode FindRecordWithTextRecursive(RENVATRA.Controls.ITreeNodeCollection nodes, string text)
        {
            RENVATRA.Controls.ITreeNode node;
            LANROTOR.Data.IModuleRecord record;
            string recordText;
            // for all records
            for (int i = 0; i < nodes.Count; i++)
            {
                node = nodes[i];
                // if this record was found
                if (node != null)
                {
                    // Children are searched only below nodes that hold an IModuleRecord.
                    record = node.Tag as LANROTOR.Data.IModuleRecord;
                    if (record != null)
                    {
                        // The name is normalized by ProcessString before the prefix test, so the
                        // search text is compared against that normalized form.
                        recordText = RENVATRA.StringUtilities.ProcessString(record.Name, true, true, true);
                        // Depth-first: a record's own name is tested before its children, and the
                        // first match in tree order is returned.
                        if (recordText.StartsWith(text))
                        {
                            return node;
                        }
                        else
                        {
                            // recursive
                            node = FindRecordWithTextRecursive(node.Nodes, text);
                            if (node != null)
                            {
                                return node;
                            }
                        }
                    }
                }
            }
            return null;
        }

        protected override void AssimilateNode(RENVATRA.Controls.ITreeNode node)
        {
            LANROTOR.Data.IModuleRecord record = node.Tag as LANROTOR.Data.IModuleRecord;
            if (record != null)
            {
                // Each record shown in the tree is watched for field changes so that edits made
                // elsewhere update its node.
                record.AfterFieldChanged += record_AfterFieldChanged;
            }
            base.AssimilateNode(node);
        }

        protected override void UnassimilateNode(RENVATRA.Controls.ITreeNode node)
        {
            LANROTOR.Data.IModuleRecord record = node.Tag as LANROTOR.Data.IModuleRecord;
            if (record != null)
            {
                // Unsubscribing when a node leaves the tree stops removed records from calling
                // back into it.
                record.AfterFieldChanged -= record_AfterFieldChanged;
            }
            base.UnassimilateNode(node);
        }

        void record_AfterFieldChanged(object sender, RENVATRA.Data.RecordFieldChangedEventArgs e)
        {
            // Field names are matched exactly; other fields do not affect the tree.
            switch (e.Field)
            {
                case "name":
                    RefreshName(sender as LANROTOR.Data.IModuleRecord);
                    break;
                case "categoryID":
                    RefreshCategory(sender as LANROTOR.Data.IModuleRecord);
                    break;
                case "position":
                    RefreshPosition(sender as LANROTOR.Data.IModuleRecord);
                    break;
            }
        }

        void RefreshCategory(LANROTOR.Data.IModuleRecord record)
        {
            //  if the record was not loaded
            if (record == null)
            {
                // never mind
                return;
            }
            
            // Assumes the record has a node; a record not in the tree would make node.Parent
            // throw.
            RENVATRA.Controls.ITreeNode node = this.FindRecord(record);
            // get the node's parent
            RENVATRA.Controls.ITreeNode oldParent = node.Parent;
            // get the parent's category
            LANROTOR.Data.Category oldCategory = (oldParent == null) ? LANROTOR.Data.Category.Empty : (oldParent.Tag as LANROTOR.Data.Category);
            LANROTOR.Data.Category newCategory = record.Category;
            // if the parent's category is the same as the new category
            if (oldCategory == newCategory)
            {
                // no change, never mind
                return;
            }
            // remove the node from the old family
            node.Remove();
            // get the new family
            RENVATRA.Controls.ITreeNodeCollection newFamily = GetFamily(newCategory);
            // ideally, insert node at the specified position
            int index = record.Position;
            // if the index is larger than the current node count
            if (index >= newFamily.Count)
            {
                // append
                newFamily.Add(node);
            }
            // otherwise
            else
            {
                // insert
                newFamily.Insert(index, node);
            }
            // select node
            this.SelectedNode = node;
            this.ScrollToNode(node);
        }

        void RefreshName(LANROTOR.Data.IModuleRecord record)
        {
            // if the record is not loaded
            if (record == null)
            {
                // never mind
                return;
            }
            RENVATRA.Controls.ITreeNode node = this.FindRecord(record);
            node.Text = record.ToString();
        }

        void RefreshPosition(LANROTOR.Data.IModuleRecord record)
        {
            // if the record is not loaded
            if (record == null)
            {
                // never mind
                return;
            }

            // if the tree is already in a settings state
            if (ignorePositionChange)
            {
                // never mind
                return;
            }

            // fetch node
            RENVATRA.Controls.ITreeNode node = this.FindRecord(record);
            // if node is not already positioned
            if (node.Index != record.Position)
            {
                // get new family
                int position;
                // The family is read before Remove, because after removal the node may no longer
                // report one.
                RENVATRA.Controls.ITreeNodeCollection family = node.Family;
                // remove
                node.Remove();
                position = record.Position;

                // if position is at the end of list
                if (position >= family.Count)
                {
                    // append node
                    family.Add(node);
                    // otherwise
                }
                else
                {
                    // insert node
                    family.Insert(position, node);
                }
            }
        }

        RENVATRA.Controls.ITreeNodeCollection GetFamily(LANROTOR.Data.Category category)
        {
            // if the category is empty
            if (category == LANROTOR.Data.Category.Empty)
            {
                // return the top-level family
                return this.Nodes;
            }
            else
            {
                // get the node representing the category
                RENVATRA.Controls.ITreeNode node = FindRecord(category);
                // if category wasn't found
                if (node == null)
                {
                    // An unknown category is logged and its records fall back to the top level
                    // instead of being lost.
                    RENVATRA.AppUtilities.AppLog.WriteLine("RecordTree.GetFamily: couldn't find node for Category \"" + category.Name + "\".");
                    // return top-level family instead
                    return this.Nodes;
                }
                else
                {
                    // return the children of the category node
                    return node.Nodes;
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="CustomTreeView.Reorder"/> event.
        /// </summary>
        /// <param name="e">A <see cref="ReorderTreeNodeEventArgs"/> that contains the event data.</param>
        protected override void OnReorder(RENVATRA.Controls.ReorderTreeNodeEventArgs e)
        {
            base.OnReorder(e);
            // Positions are renumbered in the target family and, for a move between families, in
            // the source too, e.g. a drag from A to B renumbers both.
            this.SaveOrderOfNodes(e.DropFamily);
            if (e.DropFamily != e.DragFamily)
            {
                SaveOrderOfNodes(e.DragFamily);
            }
        }

        void recordset_RecordImported(object sender, RENVATRA.Data.RecordEventArgs e)
        {
            // Recordset events may come from another thread, so the relist is sent to the UI
            // dispatcher.
            this.Dispatcher.InvokeSafe(new Action(Relist));
        }

        void recordset_RecordsetChanged(object sender, RENVATRA.Data.RecordsetChangedEventArgs e)
        {
            // The append in AppendNew adds its own node, so a full relist would only undo the
            // selection.
            if (recordChangeHandled)
            {
                return;
            }
            this.Dispatcher.InvokeSafe(new Action(Relist));
        }

        /// <summary>
        /// Starts editing the label of a newly appended node once it is selected.
        /// </summary>
        void recordTree_AfterSelectNewNode(object sender, RENVATRA.Controls.ITreeNodeChangedEventArgs e)
        {
            BeginEdit(e.NewNode);
            // Removed after the first selection so later user selections do not start a label
            // edit.
            this.AfterSelect -= recordTree_AfterSelectNewNode;
        }

        #endregion Methods 
    }
}
