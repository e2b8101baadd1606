/*
 * Carries a search request from ResultTree to its Search handlers on the worker thread, and
 * carries the matching nodes back, since DoWork hands NewNodes on as the worker's result. Its
 * Maximum, Value and IsVisible setters forward a percentage to the owning BackgroundWorker only
 * when the value changes, and IProgress.UserCancelled reads that worker's cancellation flag.
 */
using System;

using System.ComponentModel;

namespace RENVATRA.Controls
{
   /// <summary>
   /// Provide data on what node to find
   /// </summary>
   public sealed class ResultTreeSearchEventArgs : EventArgs, IProgress
   {
      private BackgroundWorker worker;
      private ITreeNodeCollection nodes;
      private double maximum = 100;
      private double value;
      private bool isVisible;

      /// <summary>
      /// Creates a new instance of ResultTreeSearchEventArgs
      /// </summary>
      public ResultTreeSearchEventArgs(BackgroundWorker worker)
      {
         this.worker = worker;
         // Starts with an empty collection, so handlers that add nothing yield an empty tree
         // rather than null.
         this.nodes = new TreeNodeCollection();
      }

      /// <summary>
      /// Gets or sets the list containing the nodes that match the search condition
      /// </summary>
      public ITreeNodeCollection NewNodes
      {
         get { return nodes; }
         set { nodes = value; }
      }


      /// <summary>
      /// Scales Value against Maximum to a whole percent, e.g. Value 30 of Maximum 120 gives 25; a
      /// Maximum of zero reports 0 instead of dividing.
      /// </summary>
      private void ReportProgress()
      {
         if (Maximum == 0)
         {
            worker.ReportProgress(0);
            return;
         }
         worker.ReportProgress((int)(Value * 100 / Maximum));
      }

      string IProgress.Label
      {
         get
         {
            throw new Exception("The method or operation is not implemented.");
         }

         set
         {
            throw new Exception("The method or operation is not implemented.");
         }
      }

      public double Maximum
      {
         get
         {
            return maximum;
         }

         set
         {
            if (maximum != value)
            {
               maximum = value;
               ReportProgress();
            }
         }
      }

      public double Value
      {
         get
         {
            return value;
         }

         set
         {
            if (this.value != value)
            {
               this.value = value;
               ReportProgress();
            }
         }
      }

      public bool IsVisible
      {
         get
         {
            return isVisible;
         }

         set
         {
            if (isVisible != value)
            {
               isVisible = value;
               ReportProgress();
            }
         }
      }

      /// <summary>
      /// True once CancelAsync has been called on the worker, so handlers can stop early.
      /// </summary>
      bool IProgress.UserCancelled
      {
         get
         {
            return worker.CancellationPending;
         }
      }
   }
}
