/*
 * Event data classes for the record tree: a cancelable one for a pending selection change, one
 * reporting the selection made, and two that pair a record with a new label or category name. Each
 * stores its values once, in readonly fields, at construction.
 */
namespace LANROTOR.Controls
{
    using RENVATRA;
    using System;
    using System.Windows;

    public sealed class RecordSelectingEventArgs 
        : System.ComponentModel.CancelEventArgs
    {
        public readonly RENVATRA.Controls.ITreeNode OldNode;
        public readonly LANROTOR.Data.IModuleRecord OldRecord;
        public readonly LANROTOR.Data.IModuleRecord NewRecord;

        public RecordSelectingEventArgs(RENVATRA.Controls.ITreeNode oldNode, RENVATRA.Controls.ITreeNode newNode)
        {
            OldNode = oldNode;
            // A null node, or a tag that is not an IModuleRecord, gives null here.
            OldRecord = (oldNode == null) ? null : oldNode.Tag as LANROTOR.Data.IModuleRecord;
            NewRecord = (newNode == null) ? null : newNode.Tag as LANROTOR.Data.IModuleRecord;
        }
    }

    public sealed class RecordTreeEventArgs 
        : EventArgs
    {
        public readonly RENVATRA.Controls.ITreeNode Node;
        /// <summary>
        /// RecordTree.OnAfterSelect leaves this null when the selected node's tag is a Category.
        /// </summary>
        public readonly LANROTOR.Data.IModuleRecord Record;
        /// <summary>
        /// True when the selection came from the tree's nodes being replaced; RecordTree.Relist
        /// raises this with a null node and record and true.
        /// </summary>
        public readonly bool SelectedDuringSetNodes;

        public RecordTreeEventArgs(RENVATRA.Controls.ITreeNode node, LANROTOR.Data.IModuleRecord record, bool duringSetNodes)
        {
            this.Node = node;
            this.Record = record;
            this.SelectedDuringSetNodes = duringSetNodes;
        }
    }

    public sealed class RecordLabelChangedArgs
        : RENVATRA.Controls.AfterNodeLabelEditEventArgs
    {
        public readonly LANROTOR.Data.IModuleRecord IModuleRecord;

        public RecordLabelChangedArgs(RENVATRA.Controls.AfterNodeLabelEditEventArgs e, LANROTOR.Data.IModuleRecord record)
            : base(e.Node, e.Label, false)
        {
            this.IModuleRecord = record;
        }
    }

    public sealed class RecordCategoryChangedArgs
        : EventArgs
    {

        public readonly LANROTOR.Data.IModuleRecord IModuleRecord;
        public readonly string Category;
        public RecordCategoryChangedArgs(LANROTOR.Data.IModuleRecord record, string category)
        {
            IModuleRecord = record;
            Category = category;
        }
    }
}
