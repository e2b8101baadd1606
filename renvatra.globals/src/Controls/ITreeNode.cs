/*
 * Contract for a node in a tree of ITreeNodeCollection lists. It links the node to its parent,
 * children and siblings, and moves to the next or previous node, either overall or among visible
 * nodes only. It holds check, expand and selection state and the display settings for its header.
 * Alongside INotifyPropertyChanged it adds separate change events for some of these properties.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace RENVATRA.Controls
{
    /// <summary>
    /// Node for a TreeView4
    /// </summary>
    public interface ITreeNode : INotifyPropertyChanged
    {
		#region Events

		event EventHandler CheckedChanged;
        event EventHandler ExpandedChanged;
        event EventHandler IsSelectableChanged;
        event EventHandler NodesChanged;
		event EventHandler Removed;
        event EventHandler ShowCheckBoxChanged;
        event EventHandler ShowRadioButtonChanged;
        event EventHandler TextChanged;

		#endregion
		#region Properties

		ITreeNodeCollection Nodes { get; set; }
        ITreeNodeCollection Family { get; }
        ITreeNode Parent { get; }
        int Index { get; }
        ITreeNode Next { get; }
		ITreeNode Previous { get; }
		ITreeNode NextSibling { get; }
		ITreeNode PreviousSibling { get; }
		ITreeNode NextVisible { get; }
        ITreeNode PreviousVisible { get; }
        int Level { get; }
        int PerceivedLevel { get; }
        bool AllowsChildren { get; set; }
        string FullPath { get; }
        bool IsChecked { get; set; }
        bool IsExpanded { get; set; }
        bool IsSelectable { get; set; }
        /// <summary>
        /// IsVisible is computed and read-only, while IsEverVisible can be set.
        /// </summary>
        bool IsVisible { get; }
        bool IsEverVisible { get; set; }
        bool ShowCheckBox { get; set; }
        bool ShowRadioButton { get; set; }
        object Tag { get; set; }
        string Text { get; set; }
        object Tooltip { get; set; }

		bool IsHeaderCreated { get; }
        UIElement Header { get; }
        bool HasChildren { get; }
		/// <summary>
		/// FontSize and FontWeight are nullable, so null is a separate state from any size or
		/// weight.
		/// </summary>
		double? FontSize { get; set; }
		FontWeight? FontWeight { get; set; }
		Thickness Margin { get; set; }

		#endregion
		#region Methods

		ITreeNode Clone();
        /// <summary>
        /// CreateHeader returns object, though Header is typed UIElement.
        /// </summary>
        object CreateHeader();

        #endregion
    }
}
