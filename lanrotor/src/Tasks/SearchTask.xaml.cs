/*
 * Runs a text search, shows its results as a tree and shows the selected result in a viewer. A
 * search can start from Search, from the search box or from a cross-reference link, and each of
 * these calls treeResults.DoSearch. treeResults_Search then runs the command, keeps the full
 * result set in searchResults, filters it, builds and sorts the nodes, and reports the count and
 * elapsed time. A filter change reuses searchResults without searching again. The selected node
 * feeds the viewer, and the viewer's state decides what is offered for copy, print and save.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LANROTOR.Controls;
using LANROTOR.Data;
using LANROTOR.Data.Search;
using static RENVATRA.AppUtilities;
using System.Windows.Threading;
using RENVATRA;
using RENVATRA.Controls;

namespace LANROTOR.Tasks
{
    /// <summary>
    /// Interaction logic for SearchTask.xaml
    /// </summary>
    public partial class SearchTask : TaskBase
    {
        /// <summary>
        /// Unfiltered results of the last search. searchBox_FilterChanged refilters these, so a
        /// filter change needs no new query.
        /// </summary>
        private SearchResultCollection searchResults = new SearchResultCollection();

        public SearchTask()
        {
            InitializeComponent();
        }

        public void Search(string text, SearchRecordsetFilter filter)
        {
            // Both box values are set before DoSearch because the search handler reads the text
            // and the filter back from the box.
            searchBox.SearchText = text;
            searchBox.SearchRecordsetFilter = filter;
            treeResults.DoSearch();
        }

        protected override void OnEnterTask()
        {
            base.OnEnterTask();
        }

        private void searchBox_SearchClicked(object sender, EventArgs e)
        {
            treeResults.DoSearch();
        }

        private void treeResults_Search(object sender, ResultTreeSearchEventArgs e)
        {
            searchTask.Dispatcher.BeginInvokeSafe( 
                () => { textTime.Text = "searching...";  }
            );

            // Elapsed time is measured in ticks from here. It covers the command, filtering, node
            // building and sorting, and is still reported if any of these throw.
            DateTime start = DateTime.Now;
            long startTicks = start.Ticks;
            // Stays 0 if anything below throws, so a failed search reports 0 results.
            int count = 0;
            try
            {
                SearchCommand command = new SearchCommand(
                    searchBox.SearchText);
                this.searchResults = command.Execute();
                // Filtering builds a separate collection, and searchResults keeps everything so
                // later filter changes can start from the full set.
                SearchResultCollection results = this.searchResults.Filter(searchBox.SearchRecordsetFilter);

                results.Do(
                    (result) =>
                    {
                        HolidayInstanceSearchResult holidaySearchResult = result as HolidayInstanceSearchResult;

                        if (holidaySearchResult != null)
                        {
                            // Holiday results are given the lectionary of the currently open
                            // location before nodes are built from them.
                            holidaySearchResult.CurrentLectionary = LANROTOR.App.Instance.OpenLocation.Lectionary;
                        }
                    }
                    );

                count = results.Count;
                e.NewNodes = results.CreateNodes();

                // do a sort for verse search results
                e.NewNodes.SortRecursive(
                    delegate(ITreeNode node1, ITreeNode node2)
                    {
                        if (node1 == null || node2 == null)
                            return 0;
                        // Nodes of different types compare as equal, so only nodes of the same
                        // type are ordered against each other.
                        if (!node1.GetType().Equals(node2.GetType()))
                            return 0;
                        SearchResultNode node1s = node1 as SearchResultNode;
                        if (node1s != null)
                        {
                            VerseSearchResult vsr1 = node1s.Result as VerseSearchResult;

                            if (vsr1 != null)
                            {
                                SearchResultNode node2s = node2 as SearchResultNode;
                                // node2 has the same type as node1 here, so node2s is not null
                                // once node1s is not.
                                VerseSearchResult vsr2 = node2s.Result as VerseSearchResult;

                                // Verses sort by number, so verse 2 comes before verse 10, while
                                // text order would put "10" first.
                                if (vsr2 != null)
                                    return vsr1.VerseNumber - vsr2.VerseNumber;
                            }
                        }

                        // Every other pair of the same type, including a verse result paired with
                        // a non-verse result, is ordered by string.CompareTo on Text.
                        return node1.Text.CompareTo(node2.Text);
                    });
            }
            catch (Exception ex)
            {
                // Only the message is logged. The code below still runs, so the tree is made
                // visible and the count and time are shown.
                AppLog.WriteLine("SearchTask.DoSearch: " + ex.Message);
            }

            double seconds = new TimeSpan(DateTime.Now.Ticks - startTicks).TotalSeconds;
            treeResults.Dispatcher.InvokeSafe(() =>
                {
                    treeResults.Visibility = Visibility.Visible;
                    // For example, 12 results found in half a second show "12 results; 0.50s".
                    textTime.Text = count + " results; " + seconds.ToString("#0.00s");
                }
            );
        }

        private void treeResults_AfterSelect(object sender, EventArgs e)
        {
            ITreeNode selectedNode = this.treeResults.SelectedNode;
            SearchResultNode searchResultNode = selectedNode as SearchResultNode;
            // A node that is not a SearchResultNode, or no selection at all, clears the viewer.
            this.viewer.SearchResult = searchResultNode == null ? null : searchResultNode.Result;
        }

        private void viewer_CrossReferenceLinkClicked(object sender, SearchEventArgs e)
        {
            // Only the text changes, so the current recordset filter stays in effect for the new
            // search.
            this.searchBox.SearchText = e.SearchString;
            treeResults.DoSearch();
        }

        private void viewer_CrossReferenceLinkClicked2(object sender, CrossReferenceLinkEventArgs e)
        {
            ISearchResult searchResult = e.SearchResult;
            // A null result clears the viewer. Otherwise the result's package is shown, wrapped in
            // LiturgyElementPackageEx.
            viewer.Object = searchResult == null ? null : new LiturgyElementPackageEx(searchResult.Package);
        }

        private void treeResults_SearchFinished(object sender, EventArgs e)
        {
            // if a pericope search, select the item in the treeResult
            {
                string s = this.searchBox.SearchText;

                // If the search text parses as a valid pericope, the tree is walked recursively
                // for a PericopeSearchResult holding an equal pericope, and the walk's result
                // becomes the selection. Other searches leave the selection alone.
                Pericope p = Pericope.Parse(s);
                if (p.IsValid)
                {
                    this.treeResults.SelectedNode = 
                        this.treeResults.Nodes.DoFnRecursive(
                        delegate(ITreeNode treeNode)
                        {
                            SearchResultNode snr = treeNode as SearchResultNode;
                            if (snr == null)
                                return null;
                            PericopeSearchResult psr = snr.Result as PericopeSearchResult;
                            if (psr == null)
                                return null;
                            if (psr.Pericope.Equals(p))
                                return treeNode;
                            return null;
                        }) as ITreeNode;
                }
            }
        }

        private void searchBox_FilterChanged(object sender, EventArgs e)
        {
            try
            {
                // With no stored results there is nothing to refilter, so the tree and the status
                // text stay as they are.
                if (searchResults != null && searchResults.Count > 0)
                {
                    SearchResultCollection results = searchResults.Filter(searchBox.SearchRecordsetFilter);
                    this.treeResults.Nodes = results.CreateNodes();
                    // Unlike a full search, no elapsed time is shown, because no query ran.
                    this.textTime.Text = results.Count.ToString() + " results";
                }
            }

            catch (Exception ex)
            {
                AppLog.WriteLine("SearchTask.searchBox_FilterChanged: " + ex.Message);
            }

            return;
        }

        private void viewer_IsXamlVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateCopyPrintSaveContent();
        }

        private void viewer_ObjectSelected(object sender, EventArgs e)
        {
            UpdateCopyPrintSaveContent();
        }

        private void UpdateCopyPrintSaveContent()
        {
            // Copy, print and save get the viewer's object only while its XAML view is visible;
            // otherwise they get null.
            if (viewer.IsXamlVisible)
            {
                this.CopyPrintSaveContent = viewer.Object;
            }
            else
            {
                this.CopyPrintSaveContent = null;
            }

        }

    }
}
