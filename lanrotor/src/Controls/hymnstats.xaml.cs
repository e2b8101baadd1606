/*
 * Shows how one hymn package's hymn is used across a month calendar and writes service entries,
 * each followed by a link that opens it. Changing the month browser reloads servicesThisMonth from
 * the user's services for the open location and then resets the calendar. The per-date check and
 * the tooltip builder read only that cached list. Clicking an Open link gives its service, stored
 * in the link's Tag, to the application as the open service and shows the service name popup in
 * edit mode.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.Generic;

using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.Search;
using LANROTOR;
using LANROTOR.Data;
using LANROTOR.Data.Modules;
using LANROTOR.Data.Packages;

namespace LANROTOR.Controls
{
    public partial class HymnStats : UserControl
    {
        public const int NumberOfPastServicesToList = 5;

        private HymnPackage hymnPackage;
        private Hymn hymn;

        /// <summary>
        /// Services for the month shown by monthBrowser, replaced on every month change, so date
        /// lookups only ever see that month.
        /// </summary>
        private List<Service> servicesThisMonth = new List<Service>();

        public HymnStats()
        {
            InitializeComponent();
        }

        public event SearchEventHandler CrossReferenceLinkClicked;

        public HymnPackage HymnPackage
        {
            get { return hymnPackage; }
        }

        /// <summary>
        /// Inserts at the start of inlines, so each call puts its service ahead of earlier ones.
        /// The year is left out for the current year, giving text such as "Mar 4  Evening " with a
        /// doubled space, because the format ends in a space and another is appended.
        /// </summary>
        private void WriteService(Service service, InlineCollection inlines)
        {
            var sb = new StringBuilder();
            if(service.Date.Year == DateTime.Today.Year)
            {
                sb.Append(service.Date.ToString("MMM d "));
            }
            else
            {
                sb.Append(service.Date.ToString("MMM d, yyyy "));
            }
            
            sb.Append(" ");
            sb.Append(service.Name);
            sb.Append(" ");
            var run = new Run(sb.ToString());
            inlines.Insert(0, run);

            var link = new Hyperlink(new Run("Open"));
            link.Tag = service;
            link.Click += hyperlink_Click;

            // InsertAfter keeps the Open link directly after this service's text, not at the end
            // of the collection.
            inlines.InsertAfter(run, link);
        }

        private void hyperlink_Click(object sender, RoutedEventArgs e)
        {
            var link = sender as Hyperlink;
            // A sender that is not a Hyperlink, or a Tag that is not a Service, makes the click do
            // nothing.
            var serv = (link == null) ? (null) : (link.Tag as Service);
            if (serv == null) return;

            App.Instance.OpenService = serv;
            App.Instance.ShowPopupServiceName(ServiceNameEditorMode.Edit);
        }

        /// <summary>
        /// True when any cached service on this date contains the package's hymn. Equals compares
        /// the whole DateTime, so a time-of-day part on either side prevents a match. hymnPackage
        /// must be set.
        /// </summary>
        private bool IsHymnUsedOnDate(DateTime date)
        {
            foreach(var service in this.servicesThisMonth.Where(service => service.Date.Equals(date)))
            {
                if(service.Metadata.ContainsHymn(this.hymnPackage.Hymn))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unchecked days get null, so no tooltip shows. Otherwise it returns a TextBlock naming
        /// each service on that date that contains the hymn, one name per line.
        /// </summary>
        private object GetTooltipForDate(DateTime date, bool isChecked)
        {
            if(!isChecked)
            {
                return null;
            }

            // Becomes true once a name is written, so a LineBreak goes before each later name but
            // not before the first.
            bool first = false;

            var res = new TextBlock();
            foreach(var service in this.servicesThisMonth.Where(service => service.Date.Equals(date)))
            {
                if (service.Metadata.ContainsHymn(this.hymnPackage.Hymn))
                {
                    if (first)
                    {
                        res.Inlines.Add(new LineBreak());
                    }
                    res.Inlines.Add(new Run(service.Name));
                    first = true;
                }
            }

            return res;

        }

        private void monthBrowser_CurrentStateChanged(object sender, EventArgs e)
        {
            ResetCalendar();
        }

        private void ResetCalendar()
        {
            var month = this.monthBrowser.Month;
            var year = this.monthBrowser.Year;

            // The selection is limited to App.Instance.OpenLocation as well as the browser's month
            // and year.
            this.servicesThisMonth = Globals.User.Services.Select(App.Instance.OpenLocation, month, year);

            this.calendar.SetMonth(year, month);
        }

        /// <summary>
        /// Raised with this control as sender, and only when handlers are attached.
        /// </summary>
        private void OnCrossReferenceLinkClicked(SearchEventArgs e)
        {
            if (CrossReferenceLinkClicked != null)
            {
                CrossReferenceLinkClicked(this, e);
            }
        }

        private void CreateStatisticsNodes()
        {
            if (this.hymnPackage != null)
            {
                var hymn = this.hymnPackage.Hymn;
            }
        }
    }
}
