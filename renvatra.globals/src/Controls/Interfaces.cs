/*
 * Declares the contracts for a tree of nodes used by WPF controls. Each INode exposes its child
 * collection, its place and links in the tree, display flags such as checked, expanded and
 * visible, and optional WPF styling values. INodeCollection is a list of INode that knows its
 * parent node and root collection, and it raises events when its contents or its nodes change. The
 * two interfaces refer to each other, so a node's Nodes and a collection's Parent form the
 * parent-child links.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;

namespace RENVATRA.Controls
{
	public interface INode : INotifyPropertyChanged
	{
		INodeCollection Nodes
		{
			get;
			set;
		}
		INodeCollection Family
		{
			get;
		}
		INode Parent
		{
			get;
		}
		int Index
		{
			get;
		}
		INode Next
		{
			get;
		}
		INode Previous
		{
			get;
		}
		INode NextSibling
		{
			get;
		}
		INode PreviousSibling
		{
			get;
		}
		INode NextVisible
		{
			get;
		}
		INode PreviousVisible
		{
			get;
		}
		int Level
		{
			get;
		}
		int PerceivedLevel
		{
			get;
		}
		bool AllowsChildren
		{
			get;
			set;
		}
		string FullPath
		{
			get;
		}
		bool IsChecked
		{
			get;
			set;
		}
		bool IsExpanded
		{
			get;
			set;
		}
		bool IsSelectable
		{
			get;
			set;
		}
		bool IsVisible
		{
			get;
		}
		bool IsEverVisible
		{
			get;
			set;
		}
		bool ShowCheckBox
		{
			get;
			set;
		}
		bool ShowRadioButton
		{
			get;
			set;
		}
		object Tag
		{
			get;
			set;
		}
		string Text
		{
			get;
			set;
		}
		double? FontSize
		{
			get;
			set;
		}
		FontWeight? FontWeight
		{
			get;
			set;
		}
		/// <summary>
		/// These styling values are nullable, so a node can leave each one unset.
		/// </summary>
		Thickness? Margin
		{
			get;
			set;
		}
		/// <summary>
		/// Node events use the plain EventHandler type, so a handler has to read any details from
		/// the sender.
		/// </summary>
		event EventHandler CheckedChanged;
		event EventHandler ExpandedChanged;
		event EventHandler IsSelectableChanged;
		event EventHandler NodesChanged;
		event EventHandler Removed;
		event EventHandler ShowCheckBoxChanged;
		event EventHandler ShowRadioButtonChanged;
		event EventHandler TextChanged;
		INode Clone();
		object CreateHeader();
	}

	public interface INodeCollection : IAssimilatingCollection<INode>, IList<INode>, ICollection<INode>, IEnumerable<INode>
	{
		int CountAll
		{
			get;
		}
		INode FirstNode
		{
			get;
		}
		INode Parent
		{
			get;
		}
		INodeCollection RootCollection
		{
			get;
		}
		INodeCollection Clone();
		/// <summary>
		/// Parent is read-only on this interface, so SetParent is the declared way to change which
		/// node owns the collection.
		/// </summary>
		void SetParent(INode node);
		event EventHandler Changed;
		event CustomTreeViewEventHandler NodeAssimilated;
		event CustomTreeViewEventHandler NodeChecked;
		event NodePropertyChangedEventHandler NodePropertyChanged;
		event CustomTreeViewEventHandler NodeTextChanged;
		event CustomTreeViewEventHandler NodeToggled;
	}
}
