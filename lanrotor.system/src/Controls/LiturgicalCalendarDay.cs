/*
 * Represents one day cell in a liturgical calendar and holds the holidays that fall on it, sorted
 * by holiday type. Any change to HolidayInstances updates the read-only IsHoliday dependency
 * property through the CollectionChanged handler. On a day that is not a Sunday, the surrounding
 * Sundays in lastSunday and nextSunday are added to GetAllHolidays' result and to the tooltip
 * built by CreateHolidaysTooltip. Those two fields must be set before either method runs on such a
 * day.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;

using RENVATRA;
using RENVATRA.Controls;
using LANROTOR.Controls;
using LANROTOR.Data;


namespace LANROTOR.Controls
{
    public class LiturgicalCalendarDay: CalendarDayBase
    {
        public readonly HolidayInstanceCollection HolidayInstances;

        /// <summary>
        /// Registered read-only, so only the private IsHoliday setter can change it. The default is
        /// false.
        /// </summary>
        public static readonly DependencyPropertyKey IsHolidayPropertyKey =
             DependencyProperty.RegisterReadOnly("IsHoliday", typeof(bool), typeof(LiturgicalCalendarDay),
                new PropertyMetadata(false));

        public LiturgicalCalendarDay()
        {
            HolidayInstances = new HolidayInstanceCollection();
            // From the first change onward, IsHoliday stays equal to whether HolidayInstances is
            // non-empty.
            HolidayInstances.CollectionChanged += new CollectionChangedEventHandler(HolidayInstances_CollectionChanged);
        }

        public bool IsHoliday
        {
            get { return (bool)GetValue(IsHolidayPropertyKey.DependencyProperty); }
            private set { SetValue(IsHolidayPropertyKey, value); }
        }

        public List<HolidayInstance> SecularHolidays = new List<HolidayInstance>();

        public HolidayInstance lastSunday;
        public HolidayInstance nextSunday;

        /// <summary>
        /// Returns a new collection, so adding to it touches neither HolidayInstances nor
        /// IsHoliday. Items pass through the sorted Add, so the two Sundays land among the day's
        /// holidays by type, not at the end.
        /// </summary>
        public HolidayInstanceCollection GetAllHolidays()
        {
            HolidayInstanceCollection output = new HolidayInstanceCollection();
            foreach (HolidayInstance date in HolidayInstances)
                output.Add(date);
            if (!IsSunday)
            {
                output.Add(lastSunday);
                output.Add(nextSunday);
            }
            return output;
        }

        public class HolidayInstanceCollection : AssimilatingCollection<HolidayInstance>
        {
            /// <summary>
            /// Hides the base Add. It applies only when the variable's static type is
            /// HolidayInstanceCollection.
            /// </summary>
            public new void Add(HolidayInstance holiday)
            {
                // Inserts before the first item whose type value is greater than or equal to the
                // new one. With types [1,3,3], adding a 3 inserts at index 1, ahead of the
                // existing 3s; adding a 4 appends at the end.
                int i = 0;
                int n = (int)holiday.Type;
                for ( ; i < this.Count; i++)
                    if ((int)this[i].Type >= n) break;
                this.Insert(i, holiday);
            }
        }

        private void HolidayInstances_CollectionChanged(object sender,
             CollectionChangedEventArgs e)
        {
            IsHoliday = this.HolidayInstances.Count > 0;
        }

        internal void CreateHolidaysTooltip()
        {
            // Days outside the shown month get no tooltip.
            if (IsInMonth)
            {
                TextBlock main = new TextBlock();
                Run day = new Run(Date.ToLongDateString());
                day.FontWeight = FontWeights.Bold;
                main.Inlines.Add(day);
                Span holidays;
                if (this.HolidayInstances.Count > 0)
                {
                    holidays = new Span();
                    // Holiday names are shown at 1.2 times the inherited font size.
                    holidays.FontSize = holidays.FontSize * 1.2;
                    holidays.FontStyle = FontStyles.Italic;
                    for (int t = 0; t < this.HolidayInstances.Count; t++)
                    {
                        // Each holiday name starts with a line break, which places it under the
                        // bold date.
                        holidays.Inlines.Add(new LineBreak());
                        holidays.Inlines.Add(new Run(HolidayInstances[t].DisplayName));
                    }
                    main.Inlines.Add(holidays);
                }
                // The two line breaks leave a blank line before the Last Sunday and Next Sunday
                // lines.
                if (!IsSunday)
                {
                    main.Inlines.Add(new LineBreak());
                    main.Inlines.Add(new LineBreak());
                    Run lastSunLabel = new Run("Last Sunday: ");
                    lastSunLabel.FontWeight = FontWeights.Bold;
                    main.Inlines.Add(lastSunLabel);
                    main.Inlines.Add(new Run(lastSunday.DisplayName));
                    main.Inlines.Add(new LineBreak());
                    Run nextSunLabel = new Run("Next Sunday: ");
                    nextSunLabel.FontWeight = FontWeights.Bold;
                    main.Inlines.Add(nextSunLabel);
                    main.Inlines.Add(new Run(nextSunday.DisplayName));
                }
                this.ToolTip = main;
            }
            else this.ToolTip = null;
        }
    }
}
