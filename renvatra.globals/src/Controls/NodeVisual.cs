/*
 * Displays one tree node as a focusable content control that holds a single text block. The text
 * and styling are rebuilt whenever the node raises TextChanged or a relevant PropertyChanged.
 * Appearance is first built in OnInitialized and is also pushed up to the item container of the
 * enclosing CustomTreeView4. Hovering starts a System.Timers timer for the system hover time. When
 * it fires, work moves back to the dispatcher to build a tooltip from the overridable
 * CreateTooltip, and leaving the control closes a tooltip that was opened this way.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Timers;
using System.Windows.Threading;

namespace RENVATRA.Controls {
	public class NodeVisual : ContentControl {
		private ITreeNode node;
		private TextBlock textBlock;
		private Timer timer;
		private bool justCreated;
		private ToolTip tt;

		public NodeVisual(ITreeNode node) {
			Focusable = true;
			this.node = node;
			this.node.TextChanged += new EventHandler(node_TextChanged);
			this.node.PropertyChanged += new PropertyChangedEventHandler(node_PropertyChanged);

			// Nodes with children start bold, and node_PropertyChanged keeps this in step when
			// HasChildren changes.
			if(this.node.HasChildren) {
				FontWeight = FontWeights.Bold;
			}

			// Create our single child visual element
			textBlock = new TextBlock();
		}

		/// <summary>
		/// Sets the text, then applies the node's font size and weight only when they are non-null.
		/// If a containing tree supplies a container, that container is hit-testable only when the
		/// node is selectable and takes the node's margin.
		/// </summary>
		public virtual void CreateAppearance() {
			if(node != null) textBlock.Text = node.Text;
			else textBlock.Text = "";

			// Add the text block as our visual child 
			this.Content = textBlock;

			//Customize the Appearance based upon the node's properties
			if(node.FontSize != null) TextBlock.FontSize = (double)node.FontSize;
			if(node.FontWeight != null) TextBlock.FontWeight = (FontWeight)node.FontWeight;

			CustomTreeView4 tree = this.FindVisualParent<CustomTreeView4>();
			// Until the visual sits inside a CustomTreeView4, tree and container are null and the
			// container settings wait for a later call.
			FrameworkElement container = tree == null ? null : tree.GetItemContainer(this);
			if(container != null) {
				container.IsHitTestVisible = node.IsSelectable;
				if(node.Margin != null) container.Margin = (Thickness)node.Margin;
			}
		}

		protected override void OnInitialized(EventArgs e) {
			base.OnInitialized(e);
			CreateAppearance();
		}

		protected ITreeNode Node {
			get { return node; }
		}

		protected TextBlock TextBlock {
			get { return textBlock; }
		}

		private void node_TextChanged(object sender, EventArgs e) {
			CreateAppearance();
		}

		void node_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			switch(e.PropertyName) {
				case "FontWeight":
				case "Margin":
					CreateAppearance();
					break;
				case "HasChildren":
					if(node.HasChildren) {
						this.FontWeight = FontWeights.Bold;
					}
					else {
						// ClearValue returns FontWeight to its styled or inherited value rather
						// than forcing Normal.
						this.ClearValue(FontWeightProperty);
					}
					break;
				case "IsSelectable":
					CreateAppearance();
					break;
			}
		}


		protected override void OnMouseEnter(MouseEventArgs e) {
			// A timer starts only while no tooltip is attached, so once timer_Elapsed has set one,
			// later hovers are handled by ToolTipService.
			if(ToolTip == null) {
				timer =new Timer();
				// A System.Timers.Timer raises Elapsed on a thread-pool thread, which is why
				// timer_Elapsed marshals its work onto the Dispatcher.
				timer.Interval = SystemParameters.MouseHoverTime.TotalMilliseconds;
				timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
				timer.Start();
			}
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(MouseEventArgs e) {
			if(timer != null) {
				DisposeTimer();
			}
			// justCreated marks a tooltip that timer_Elapsed opened by hand, and only that one is
			// closed here.
			if(justCreated) {
				justCreated = false;
				tt.IsOpen = false;
			}
			base.OnMouseLeave(e);
		}

		private void timer_Elapsed(object sender, ElapsedEventArgs e) {
			DisposeTimer();

			Dispatcher.BeginInvokeSafe(new Action(() => {
				// The mouse may have left between the timer firing and this callback running, so
				// nothing is shown in that case.
				if(!IsMouseOver) return;
				object o = CreateTooltip();
				if(o != null) {
					tt = new ToolTip();
					tt.Content = o;
					ToolTipService.SetToolTip(this, tt);
					tt.IsOpen = true;
					justCreated = true;
				};
				return;
			}));
		}

		private void DisposeTimer() {
			// The handler is unhooked before stopping and disposing, so this timer raises no
			// further tooltip work.
			timer.Elapsed -= new ElapsedEventHandler(timer_Elapsed);
			timer.Stop();
			timer.Dispose();
		}


		/// <summary>
		/// Subclasses return the tooltip content; null means no tooltip is created.
		/// </summary>
		protected virtual object CreateTooltip() {
			return null;
		}
	}
}
