using System;
using System.Collections;
using System.Collections.Generic;

namespace RENVATRA.Controls
{
    /// <summary>
    /// This is an ITreeNode-specific collection.  It provides many
    /// event hooks that are useful for the TreeView4.
    /// </summary>
    public interface ITreeNodeCollection : IAssimilatingCollection<ITreeNode> 
	{
        #region Events

        event EventHandler Changed;
        /// <summary>
        /// Raised when a node is taken into this collection from elsewhere.
        /// </summary>
        event CustomTreeViewEventHandler NodeAssimilated;
        event TreeView4EventHandler NodeChecked;
        event NodePropertyChangedEventHandler NodePropertyChanged;
        event TreeView4EventHandler NodeToggled;

		#endregion
		#region Properties

		/// <summary>
		/// Counts every descendant, whereas Count covers only direct children.
		/// </summary>
		int CountAll { get; }
        ITreeNode FirstNode { get; }
        ITreeNode LastNode { get; }
        ITreeNode Parent { get; }
        /// <summary>
        /// Topmost collection of the hierarchy this one belongs to.
        /// </summary>
        ITreeNodeCollection RootCollection { get; }

		#endregion
		#region Methods

		/// <summary>
        /// Clones the entire hierarchy
        /// </summary>
        /// <returns></returns>
        ITreeNodeCollection Clone();

        /// <summary>
        /// Sets the passed in node's Parent to the Parent for this collection
        /// </summary>
        /// <param name="node"></param>
        void SetParent(ITreeNode node);

        /// <summary>
        /// Returns an enumerator that makes a depth-first loop through the collection
        /// </summary>
        /// <returns></returns>
        IEnumerator GetTreeEnumerator();

		#endregion
	}
}
