using System;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Input;

namespace RENVATRA.Controls
{
   /// <summary>
   /// Tree that runs its search on a BackgroundWorker. Selection requests made while a search runs
   /// are held and applied once the new results have replaced Nodes.
   /// </summary>
   public class ResultTree : TreeView4
   {
      private BackgroundWorker bwSearch;
      private ITreeNode selectNodeAfterSearch;
      private object selectValueAfterSearch;
      private bool doSearchOnReset;

      static ResultTree()
      {
      }

      public ResultTree()
      {
         this.AllowLabelEdit = false;
      }

      /// <summary>
      /// Occurs when a search has been requested
      /// </summary>
      public event ResultTreeSearchEventHandler Search;

      /// <summary>
      /// Occurs when a serach operation has been concluded
      /// </summary>
      public event EventHandler SearchFinished;

      /// <summary>
      /// Gets a value indicating that a search is currently running
      /// </summary>
      public bool IsDuringSearch
      {
         get { return bwSearch != null && bwSearch.IsBusy; }
      }

      /// <summary>
      /// Gets or sets the currently selectd node
      /// </summary>
      public override ITreeNode SelectedNode
      {
         get
         {
            return base.SelectedNode;
         }
         set
         {
            // While searching, the node is only remembered, because Nodes is replaced when the
            // search completes. Only the last request is kept.
            if (IsDuringSearch)
            {
               selectNodeAfterSearch = value;
            }
            else
            {
               base.SelectedNode = value;
            }
         }
      }

      /// <summary>
      /// Gets or sets the node containing the assigned value, if an object is assigned to the
      /// System.Windows.Forms.TreeView.SelectedValue property and no node is associated
      /// with the object, the value is null
      /// </summary>
      public override object SelectedValue
      {
         get
         {
            return base.SelectedValue;
         }
         set
         {
            if (IsDuringSearch)
            {
               selectValueAfterSearch = value;
            }
            else
            {
               base.SelectedValue = value;
            }
         }
      }

      /// <summary>
      /// Cancels a search operation, do nothing if no search was running
      /// </summary>
      public void CancelSearch()
      {
         // Dropping the reference makes IsDuringSearch false at once. A worker that was cancelled
         // still runs its DoWork to the end and cleans up there.
         if (bwSearch != null)
         {
            if (bwSearch.IsBusy)
            {
               bwSearch.CancelAsync();
            }
            bwSearch = null;
         }
      }

      /// <summary>
      /// Do a new search operation, cancel already running one if necessary
      /// </summary>
      public void DoSearch()
      {
         // cancel already running search, start new search on reset
         if (bwSearch != null && bwSearch.IsBusy)
         {
            // The flag makes the cancelled worker start the next search instead of publishing its
            // stale result.
            doSearchOnReset = true;
            bwSearch.CancelAsync();
         }

         // start a new search
         else
         {
            DoSearchOnReset();
         }
      }

      private void bwSearch_DoWork(object sender, DoWorkEventArgs e)
      {
         // get sender worker
         var searchWorker = sender as BackgroundWorker;
         if (searchWorker == null)
         {
            return;
         }

         // run search
         try
         {
            // The Search handler runs on the worker thread. It fills args.NewNodes, which is
            // handed to the completion handler as e.Result.
            if (Search != null)
            {
               var args = (ResultTreeSearchEventArgs)e.Argument;
               Search(this, args);
               e.Result = args.NewNodes;
            }
         }
         catch (Exception ex)
         {
            // Exceptions are logged, not rethrown. If the handler fails before NewNodes is read,
            // the result is null and the tree ends up empty.
            AppUtilities.AppLog.WriteLine("ResultTree.DoWork: " + ex.Message);
            AppUtilities.AppLog.WriteLine(ex.GetCallStack().WithoutOverloads);
         }

         // A cancelled worker unhooks its handlers here, so its RunWorkerCompleted does no work.
         // The restart or the restore is marshalled to the UI thread instead, because both touch
         // the control and the cursor.
         if (searchWorker.CancellationPending)
         {
            DestroySearchThread(searchWorker);
            if (doSearchOnReset)
            {
               this.Dispatcher.InvokeSafe(RestoreTreeView);
               this.Dispatcher.InvokeSafe(DoSearchOnReset);
            }
            else
            {
               this.Dispatcher.InvokeSafe(RestoreTreeView);
            }
         }
      }

      private void bwSearch_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
      {
         var searchWorker = sender as BackgroundWorker;
         if (searchWorker != null)
         {
            DestroySearchThread(searchWorker);
         }

         // A pending restart wins over applying this result.
         if (doSearchOnReset)
         {
            RestoreTreeView();
            DoSearchOnReset();
            return;
         }

         // The "as" cast leaves Nodes null when the result is missing or of another type.
         var nodes = e.Result as ITreeNodeCollection;
         this.Nodes = nodes;

         // The worker is no longer busy here, so these assignments reach the base setters. A
         // pending node takes precedence over a pending value, and only one of them is applied.
         if (selectNodeAfterSearch != null)
         {
            this.SelectedNode = selectNodeAfterSearch;
            selectNodeAfterSearch = null;
         }
         else if (selectValueAfterSearch != null)
         {
            this.SelectedValue = selectValueAfterSearch;
            selectValueAfterSearch = null;
         }

         RestoreTreeView();

         if (SearchFinished != null)
         {
            SearchFinished(this, EventArgs.Empty);
         }
      }

      private void RestoreTreeView()
      {
         // Balances the BeginUpdate and wait cursor set in DoSearchOnReset. Every search path must
         // end here exactly once.
         EndUpdate();
         Mouse.OverrideCursor = null;
      }

      private BackgroundWorker CreateSearchThread()
      {
         var backgroundThread = new BackgroundWorker();
         // Must stay true: ResultTreeSearchEventArgs calls ReportProgress, which throws
         // InvalidOperationException on a worker that does not report progress.
         backgroundThread.WorkerReportsProgress = true;
         backgroundThread.WorkerSupportsCancellation = true;
         backgroundThread.DoWork += new DoWorkEventHandler(bwSearch_DoWork);
         backgroundThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwSearch_RunWorkerCompleted);
         return backgroundThread;
      }

      private void DestroySearchThread(BackgroundWorker bwSearch)
      {
         if (bwSearch == null)
         {
            return;
         }
         bwSearch.DoWork -= new DoWorkEventHandler(bwSearch_DoWork);
         bwSearch.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(bwSearch_RunWorkerCompleted);
         bwSearch.Dispose();
      }

      /// <summary>
      /// Clears the tree and starts a fresh worker. It must run on the UI thread because it sets
      /// Nodes, the selection and the cursor.
      /// </summary>
      private void DoSearchOnReset()
      {
         doSearchOnReset = false;
         this.Nodes = null;
         this.SelectedNode = null;
         Mouse.OverrideCursor = Cursors.Wait;
         this.BeginUpdate();
         bwSearch = CreateSearchThread();
         // The args keep the worker, so progress reports and the cancellation poll reach this
         // search and no other.
         ResultTreeSearchEventArgs args = new ResultTreeSearchEventArgs(bwSearch);
         bwSearch.RunWorkerAsync(args);
      }
   }
}
