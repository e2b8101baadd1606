using RENVATRA.Controls;
using LANROTOR.Data;

namespace LANROTOR.Controls
{
	/// <summary>
	/// The outline of a service or liturgy: a tree of its elements, drawn by their
	/// ServiceElementVisuals. The mode decides what the visuals show: preview lines, warnings and
	/// errors in edit and insert mode, and drop hints for packages in edit mode.
	/// </summary>
	public class ServiceOutline : CustomTreeView4
	{
		private ServiceOutlineMode mode;

		public ServiceOutlineMode Mode
		{
			get { return mode; }
			set
			{
				if (mode == value)
					return;
				mode = value;
				// Visuals already made read the mode only when they build their look, so they
				// are rebuilt; visuals made later read the new mode themselves.
				for (ITreeNode node = Nodes == null ? null : Nodes.FirstNode; node != null; node = node.Next)
				{
					if (node.IsHeaderCreated && node.Header is LiturgyElementVisual)
						((LiturgyElementVisual)node.Header).CreateAppearance();
				}
			}
		}

		public bool IsInEditMode
		{
			get { return mode == ServiceOutlineMode.Edit; }
		}

		public bool IsInInsertMode
		{
			get { return mode == ServiceOutlineMode.Insert; }
		}

		/// <summary>
		/// The selected node when it is an element; null when nothing, or something else, is
		/// selected.
		/// </summary>
		public ILiturgyElement SelectedElement
		{
			get { return SelectedNode as ILiturgyElement; }
			set { SelectedNode = value; }
		}

		/// <summary>
		/// Shows the given elements with nothing selected.
		/// </summary>
		public ServiceElementCollection ServiceElements
		{
			get { return Nodes as ServiceElementCollection; }
			set { SetNodes(value, null); }
		}
	}
}
