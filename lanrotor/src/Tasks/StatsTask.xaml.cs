/*
 * Computes hymn usage statistics over the user's services and draws them on two tabs. One tab is a
 * popularity chart of uses per hymn with a detail tree; the other is a history chart plotting each
 * use by date against hymn number. OnEnterTask loads rawStats, a map from each hymn in all hymnals
 * to the services that used it. Later changes to the tab, date pickers, usage option or
 * hymn-number range only refilter that map and rebuild the affected chart. Each tab has its own
 * date bounds; the popularity tab also filters by use count, and the history tab by hymn-number
 * range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using LANROTOR.Data;
using LANROTOR.Controls;
using RENVATRA.Controls;

namespace LANROTOR.Tasks
{
    /// <summary>
    /// Interaction logic for StatsTask.xaml
    /// </summary>
    public partial class StatsTask : TaskBase
    {
        /// <summary>
        /// Filled on each entry to the task. The regenerate methods remove services only from the
        /// lists returned by Clone, not from the lists stored here.
        /// </summary>
        private Dictionary<Hymn, List<Service>> rawStats = new Dictionary<Hymn, List<Service>>();

        public StatsTask()
        {
            InitializeComponent();
        }

        protected override void OnEnterTask()
        {
            base.OnEnterTask();

            // Without a chosen start date, the range reaches back as far as the preferences say.
            if (!this.datePickerStart.SelectedDate.HasValue) minDate2 = DefaultMinDate;
            // Each tab's start bound is reset on its own, so a start date the user has picked
            // survives re-entering the task.
            if (!this.datePickerStart1.SelectedDate.HasValue) minDate1 = DefaultMinDate;
            // Statistics are read again on every entry, so the charts reflect the services as they
            // are when the task opens.
            rawStats = LANROTOR.Globals.User.Services.GetHymnStats(LANROTOR.Globals.Hymnals.SelectMany(hymnal => hymnal.Hymns));
            RegenerateStats();
        }

        private void RegenerateStats()
        {
            // Only the visible tab is rebuilt here. The other tab is rebuilt when
            // tabControl_SelectionChanged selects it; any other index rebuilds nothing.
            switch (this.tabControl.SelectedIndex)
            {
                case 0:
                    RegeneratePopularityStats();
                    break;
                case 1:
                    RegenerateHistoryStats();
                    break;
            }

            return;
        }

        private void RegenerateHistoryStats()
        {
            // generate chart data from stats
            ChartData data = new ChartData();

            foreach (Hymn hymn in rawStats.Keys)
            {
                List<Service> hymnServices = rawStats[hymn].Clone();

                // index advances only when a service is kept, because RemoveAt shifts the
                // following items down into the current slot.
                for (int index = 0; index < hymnServices.Count; )
                {
                    DateTime date = hymnServices[index].Date;
                    // Both date bounds are inclusive. With the Forever range and no end date, no
                    // service is removed.
                    if (date < minDate1 || date > maxDate1)
                        hymnServices.RemoveAt(index);
                    else
                        index++;
                }

                {
                    // A number that parses as an integer must lie within
                    // minHymnNumber..maxHymnNumber, bounds inclusive; one that does not parse
                    // skips this test. With the range 330-1000, "450" is kept and "120" is
                    // dropped, while "12.5" fails the integer parse but parses as a double, so it
                    // is plotted whatever the range.
                    int hymnNumber;

                    // is free hymn, use it in report
                    // is not a free hymn?
                    bool includeHymn = (int.TryParse(hymn.number, out hymnNumber) == false || (hymnNumber >= minHymnNumber && hymnNumber <= maxHymnNumber));

                    // Y is the hymn number itself. A number that is not numeric has no place on
                    // the Y axis, so it gets no points.
                    double y;
                    if(includeHymn && double.TryParse(hymn.number, out y))
                    {
                        foreach (Service service in hymnServices)
                        {
                            DataPoint point = new DataPoint();
                            
                            point.Tooltip = hymn.Name;

                            // X counts whole days since DateTime.MinValue, and the integer
                            // division drops the time of day. The label code below turns these day
                            // counts back into dates.
                            point.X = service.Date.Ticks / TimeSpan.TicksPerDay;
                            point.Y = y;
                            data.Points.Add(point);
                        }
                    }
                }
            }

            // generate labels
            {
                System.Windows.Rect r = data.Points.GetArea();
                
                // Without points the area is empty and the chart stays empty, without labels.
                if (!r.IsEmpty)
                {
                    {
                        DateTime start = new DateTime((Int64)(TimeSpan.TicksPerDay * r.Left));
                        DateTime end = new DateTime((Int64)(TimeSpan.TicksPerDay * r.Right));

                        // The end is rounded up to the first of the next month unless it already
                        // falls on a first. So 14 March becomes 1 April, and a December date after
                        // the 1st becomes 1 January of the next year.
                        if (end.Day > 1)
                        {
                            int year = end.Year;
                            int month = end.Month;
                            month++;
                            if (month > 12)
                            {
                                year++;
                                month = 1;
                            }
                            end = new DateTime(year, month, 1);
                        }

                        // Labels start on the start day itself, not on a month start, and step one
                        // month at a time. A start on the 20th labels the 20th of each month.
                        // AddMonths clamps to the month's length, so a start on the 31st drops to
                        // the 28th or 29th after February and stays there.
                        DateTime adder = start;
                        while (adder <= end)
                        {
                            data.LabelsX.Add(adder.Ticks / TimeSpan.TicksPerDay, adder.ToString("MMM yy"));
                            adder = adder.AddMonths(1);
                        }
                    }

                    {
                        // Y labels cover every whole hymn number between the lowest and the
                        // highest plotted one. In a WPF Rect, Top is the smaller Y value.
                        double startY = Math.Ceiling(r.Top);
                        double endY = Math.Floor(r.Bottom);
                        for (double adderY = startY; adderY <= endY; adderY++)
                        {
                            data.LabelsY.Add(adderY, adderY.ToString("#0"));
                        }
                    }
                }
            }

            graph1.Data = data;

            return;
        }

        private void RegeneratePopularityStats()
        {
            // fill in this.treeDetails with new TreeNodes
            TreeNodeCollection nodes = new TreeNodeCollection();

            // generate chart data from stats
            ChartData data = new ChartData();

            // generate chart data points
            // also generate detail tree view item for each point/hymn

            int count = 0;

            // Bars get X positions in the order rawStats enumerates its hymns, not in sorted
            // order.
            foreach (Hymn hymn in rawStats.Keys)
            {
                List<Service> hymnServices = rawStats[hymn].Clone();

                for (int index = 0; index < hymnServices.Count; )
                {
                    DateTime date = hymnServices[index].Date;
                    if (date < minDate2 || date > maxDate2)
                        hymnServices.RemoveAt(index);
                    else
                        index++;
                }

                int uses = hymnServices.Count;
                // Both limits are inclusive. The defaults 1..MaxValue leave out unused hymns,
                // while option 3 sets both limits to 0 so only unused hymns remain.
                if (uses >= minimumUses && uses <= maximumUses)
                {
                    /* detail node */
                    nodes.Append(hymn.ToString());

                    DataPoint point = new DataPoint();
                    // count advances only for hymns that pass the filter, so X positions run 0, 1,
                    // 2 with no gaps for hymns left out.
                    point.X = count++;
                    point.Y = uses;
                    point.Tooltip = hymn.Name;
                    // A hymn with no uses still gets an X label and a detail node, but no point,
                    // so it shows as an empty slot.
                    if (uses > 0)
                    {
                        data.Points.Add(point);
                    }
                    data.LabelsX.Add(point.X, hymn.number);
                }
            }

            // generate labels
            {
                System.Windows.Rect r = data.Points.GetArea();
                
                {
                    {
                        // Y labels start at 0 so bars are read from zero. If the area is empty, an
                        // empty Rect's Bottom is negative infinity and the loop adds no labels.
                        double startY = 0;
                        double endY = Math.Floor(r.Bottom);
                        for (double adderY = startY; adderY <= endY; adderY++)
                        {
                            data.LabelsY.Add(adderY, adderY.ToString("#0"));
                        }
                    }
                }

                // The detail tree is sorted by text, independently of the chart's X order.
                nodes.Sort(
                    delegate(ITreeNode a, ITreeNode b)
                    {
                        return a.Text.CompareTo(b.Text);
                    }
                    );
                treeDetails2.Nodes = nodes;
                graph2.Data = data;
            }

            return;
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection and value events can fire while the XAML is still loading, so regeneration
            // waits until the control is loaded.
            if (IsLoaded == false)
                return;

            RegenerateStats();
        }

        private void comboShowOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsLoaded == false)
                return;

            Visibility minUsesVisible = Visibility.Collapsed;
            Visibility graphVisible = Visibility.Visible;

            // Reset first so that leaving option 3, the only case that lowers it, restores the
            // upper limit.
            maximumUses = Int32.MaxValue;

            // Index 0 shows all hymns and 1 hymns used at least once. Index 2 shows hymns used at
            // least the up-down value, with that control shown. Index 3 shows only unused hymns,
            // with the chart hidden.
            switch (this.comboShowOptions.SelectedIndex)
            {
                case 0:
                    minimumUses = 0;
                    break;

                case 1:
                    minimumUses = 1;
                    break;

                case 2:
                    {
                        minimumUses = (int)this.upDownMinUses.Value;
                        minUsesVisible = Visibility.Visible;
                        break;
                    }

                case 3:
                    {
                        minimumUses = 0;
                        this.maximumUses = 0;
                        graphVisible = Visibility.Collapsed;
                        break;
                    }
            }

            this.upDownMinUses.Visibility = minUsesVisible;
            this.textTimes.Visibility = minUsesVisible;
            this.graph2.Visibility = graphVisible;

            RegeneratePopularityStats();
        }

        int minimumUses = 1;
        int maximumUses = Int32.MaxValue;

        private void upDownMinUses_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (IsLoaded == false)
                return;

            // The value is applied only while the control is visible, which is option 2. Otherwise
            // option 2 reads it when it is selected.
            if (this.upDownMinUses.Visibility == Visibility.Visible)
            {
                minimumUses = (int)this.upDownMinUses.Value;

                // change singular/plural text
                if (minimumUses == 1)
                    this.textTimes.Text = "time.";
                else
                    this.textTimes.Text = "times.";

                // regenerate the graph
                RegeneratePopularityStats();
            }
        }

        /// <summary>
        /// The default lower bound (set on entering the task, and restored by clearing a start
        /// picker) is DefaultMinDate; the end bound defaults to MaxValue.
        /// </summary>
        DateTime minDate1 = new DateTime(1753, 1, 1);
        DateTime maxDate1 = DateTime.MaxValue;

        /// <summary>
        /// Bounds for the popularity tab, set by datePickerStart and datePickerEnd. The pair above
        /// bounds the history tab through the pickers whose names end in 1.
        /// </summary>
        DateTime minDate2 = new DateTime(1753, 1, 1);
        DateTime maxDate2 = DateTime.MaxValue;

        /// <summary>
        /// The start of Preferences.StatisticsRange: that many months before today, or 1753-01-01
        /// (no limit) for Forever.
        /// </summary>
        static DateTime DefaultMinDate
        {
            get
            {
                // Indexed by the StatisticsRange value: 0 gives 3 months back, 2 gives 12 and 6
                // gives 60. Any value from 7 up falls through to the no-limit date.
                int[] months = { 3, 6, 12, 15, 24, 36, 60 };
                int range = (int)LANROTOR.Globals.Preferences.StatisticsRange;
                return range < months.Length ? DateTime.Today.AddMonths(-months[range]) : new DateTime(1753, 1, 1);
            }
        }

        private void datePickerStart_SelectionChanged(object sender, EventArgs e)
        {
            if (IsLoaded == false)
                return;

            // With no date selected, the bound goes back to its default, the preferences' range.
            minDate2 = this.datePickerStart.SelectedDate.HasValue ? this.datePickerStart.SelectedDate.Value : DefaultMinDate;
            RegeneratePopularityStats();
        }

        private void datePickerEnd_SelectionChanged(object sender, EventArgs e)
        {
            if (IsLoaded == false)
                return;

            // Clearing the end picker removes the upper bound.
            maxDate2 = this.datePickerEnd.SelectedDate.HasValue ? this.datePickerEnd.SelectedDate.Value : DateTime.MaxValue;
            RegeneratePopularityStats();
        }
        
        private void datePickerStart1_SelectionChanged(object sender, EventArgs e)
        {
            if (IsLoaded == false)
                return;

            minDate1 = this.datePickerStart1.SelectedDate.HasValue ? this.datePickerStart1.SelectedDate.Value : DefaultMinDate;
            RegenerateHistoryStats();
        }

        private void datePickerEnd1_SelectionChanged(object sender, EventArgs e)
        {
            if (IsLoaded == false)
                return;

            maxDate1 = this.datePickerEnd1.SelectedDate.HasValue ? this.datePickerEnd1.SelectedDate.Value : DateTime.MaxValue;
            RegenerateHistoryStats();
        }

        /// <summary>
        /// Hymn-number range for the history tab, both bounds inclusive.
        /// textHymnNumbers_TextChanged restores these same values when the box holds no number.
        /// </summary>
        int minHymnNumber = 330;
        int maxHymnNumber = 1000;

        private void textHymnNumbers_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsLoaded == false)
                return;

            // Empty entries are dropped, so "-500" gives one part and means 500 to 500, and "--"
            // gives no parts and resets the range.
            string[] parts = this.textHymnNumbers.Text.Split(new char[]{'-'}, StringSplitOptions.RemoveEmptyEntries);

            // if no parts, default to reset values
            if (parts.Length == 0)
            {
                minHymnNumber = 330;
                maxHymnNumber = 1000;
            }
            // if only one part, min=max
            else if (parts.Length == 1)
            {
                int single;
                // Text that does not parse keeps the previous range and skips regeneration until
                // the text is valid again.
                if (Int32.TryParse(parts[0], out single) == false)
                    return;
                minHymnNumber = maxHymnNumber = single;
            }
            else
            {
                // Parts beyond the second are ignored, so "400-500-600" means 400 to 500. The
                // order is not checked, so "500-400" leaves no integer number in range.
                int first, second;
                if (Int32.TryParse(parts[0], out first) == false || Int32.TryParse(parts[1], out second) == false)
                    return;
                minHymnNumber = first;
                maxHymnNumber = second;
            }

            RegenerateHistoryStats();
        }

        private void textHymnNumbers_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // if the text is a dash, skip it
            if (e.Text.Equals( "-"))
                return;

            // if the text is not a number, disallow
            Int16 temp;
            // Each typed piece must parse as a 16-bit integer, which lets digits through and
            // blocks letters and spaces. Marking the input handled keeps it out of the box.
            if (Int16.TryParse(e.Text, out temp) == false)
            {
                e.Handled = true;
            }
        }
    }
}
