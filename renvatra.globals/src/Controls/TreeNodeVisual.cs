/*
 * Displays a tree node as a text block and keeps it in step with the node through its TextChanged
 * and PropertyChanged events, rebuilding via CreateAppearance. Nodes with children are shown bold.
 * Tooltips are built lazily: entering with the mouse starts a timer set to the system hover time,
 * and on its tick the work is sent to the dispatcher, which creates and opens a tooltip only if
 * the mouse is still over the control. Leaving the control disposes a pending timer and closes a
 * tooltip opened this way.
 */
using System;
using System.ComponentModel;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using static RENVATRA.AppUtilities;
using RENVATRA.Controls;


namespace RENVATRA.Controls
{
    /// <summary>
    /// A ContentControl implementation that is best for (but not limited to) displaying ITreeNode instances.
    /// </summary>
    /// <remarks>
    /// Subclasses may support custom content.
    /// </remarks>
    public class TreeNodeVisual : ContentControl
    {
        private ITreeNode   node;
        private TextBlock   textBlock;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why timer_Elapsed
        /// goes through the dispatcher before touching UI.
        /// </summary>
        Timer timer;
        /// <summary>
        /// Set when the hover timer opens a tooltip, so MouseLeave closes that tooltip once.
        /// </summary>
        private bool justCreated = false;
        private ToolTip tt;
        private bool refreshOnLoad;

        public TreeNodeVisual(ITreeNode node)
        {
            Focusable = true;
            Loaded += new RoutedEventHandler(TreeNodeVisual_Loaded);
            
            this.node = node;
            node.TextChanged += node_TextChanged;
            node.PropertyChanged += node_PropertyChanged;

            // Bold is set on the control itself; node_PropertyChanged clears it again when the
            // children go away.
            if (node.HasChildren)
            {
                this.FontWeight = FontWeights.Bold;
            }

            textBlock = new TextBlock();
        }

        public virtual void CreateAppearance()
        {
            if (node != null)
            {
                textBlock.Text = node.Text;
            }
            else
            {
                textBlock.Text = "";
            }
            this.Content = textBlock;

            // Node font settings go on the TextBlock, separate from the control-level bold; null
            // values leave the current setting.
            if (node.FontSize != null)
            {
                TextBlock.FontSize = node.FontSize.Value;
            }

            if (node.FontWeight != null)
            {
                TextBlock.FontWeight = node.FontWeight.Value;
            }

            // Hit testing on the containing TreeView4 item follows IsSelectable, so unselectable
            // nodes cannot be clicked; without a tree view or container this step is skipped.
            var treeView = this.FindVisualParent<TreeView4>();
            var item = treeView == null ? null : treeView.GetItemContainer(this);
            if (item != null)
            {
                item.IsHitTestVisible = node.IsSelectable;
            }
        }

        #region INITIALIZATION CODE

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            CreateAppearance();
        }

        #endregion

        #region PROTECTED DATA

        protected ITreeNode Node
        {
            get{return node;}
        }

        protected TextBlock TextBlock
        {
            get{return textBlock;}
        }

        #endregion

        #region PRIVATE CODE

        private void node_TextChanged(object sender, EventArgs e)
        {
            // Besides rebuilding now, flags another rebuild for the next Loaded event.
            this.refreshOnLoad = true;
            CreateAppearance();
        }

        private void node_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "HasChildren":
                    if (node.HasChildren)
                    {
                        this.FontWeight = FontWeights.Bold;
                    }
                    else
                    {
                        this.ClearValue(Control.FontWeightProperty);
                    }
                    break;

                case "FontWeight":
                case "Margin":
                    CreateAppearance();
                    break;

                case "IsSelectable":
                    CreateAppearance();
                    break;
            }
        }
        #endregion

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // A timer starts only while no tooltip is assigned; once one is set through
            // ToolTipService, later hovers use it directly.
            if (ToolTip == null)
            {
                timer = new Timer();
                timer.Interval = SystemParameters.MouseHoverTime.TotalMilliseconds;
                timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
                timer.Start();
            }

            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (timer != null)
            {
                // Cancels a hover that has not produced a tooltip yet.
                DisposeTimer();
            }

            if (this.justCreated)
            {
                this.justCreated = false;
                tt.IsOpen = false; 
            }

            base.OnMouseLeave(e);
        }

        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Disposing on the first tick makes the timer fire only once.
            DisposeTimer();

            this.Dispatcher.BeginInvokeSafe(
                new Action(delegate
                    {
                        // The mouse may have left between the tick and this callback running.
                        if (!IsMouseOver)
                        {
                            return;
                        }

                        object content = null;

                        try
                        {
                            content = CreateTooltip();
                        }
                        catch (Exception ex)
                        {
                            AppLog.WriteLine("TreeNodeVisual.timer_Elapsed: " + ex.Message);
                        }

                        if (content != null)
                        {
                            this.tt = new ToolTip();
                            tt.Content = content;
                            // Assigning the tooltip makes ToolTip non-null, so later MouseEnter
                            // calls start no timer.
                            ToolTipService.SetToolTip(this, tt);
                            tt.IsOpen = true;
                            justCreated = true;
                        }
                    }
                )
            );
        }

        private void DisposeTimer()
        {
            // Removing with a new delegate works because delegate equality compares target and
            // method.
            timer.Elapsed -= new ElapsedEventHandler(timer_Elapsed);
            timer.Stop();
            timer.Dispose();
        }

        /// <summary>
        /// A null result means no tooltip is shown.
        /// </summary>
        protected virtual object CreateTooltip()
        {
            return node.Tooltip;
        }

        /// <summary>
        /// Only flags a rebuild, which happens on the next Loaded event.
        /// </summary>
        protected internal virtual void OnTreeViewChanged()
        {
            this.refreshOnLoad = true;
        }

        void TreeNodeVisual_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.refreshOnLoad)
            {
                CreateAppearance();
                this.refreshOnLoad = false;
            }
        }
    }
}
