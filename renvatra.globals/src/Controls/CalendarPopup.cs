/*
 * Hosts a month browser and a calendar taken from its control template, moving the calendar to
 * whatever month and year the browser shows and re-raising the calendar's selection changes as
 * this control's own event. Both parts are only wired up in OnApplyTemplate, so SelectedDate can
 * be read only after the template has been applied.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace RENVATRA.Controls {
  public class CalendarPopup : Control
  {
    MonthBrowser monthBrowser;
    CalendarBase calendar;
    static CalendarPopup() {
      DefaultStyleKeyProperty.OverrideMetadata(
          typeof(CalendarPopup),
          new FrameworkPropertyMetadata(typeof(CalendarPopup)));
    }
    public CalendarPopup() {

    }
    public event EventHandler SelectionChanged;

    public DateTime? SelectedDate {
      get {
        return calendar.SelectedDate;
      }
    }
    public override void OnApplyTemplate() {
      base.OnApplyTemplate();
      // Both parts must exist in the template under these names; if one is missing, the field
      // stays null and the subscription below throws NullReferenceException.
      monthBrowser = (MonthBrowser)GetTemplateChild("PART_MonthBrowser");
      calendar = (CalendarBase)GetTemplateChild("PART_Calendar");
      monthBrowser.CurrentStateChanged += monthBrowser_CurrentStateChanged;
      calendar.SelectionChanged += calendar_SelectionChanged;
    }

    void calendar_SelectionChanged(object sender, EventArgs e) {
      OnSelectionChanged(e);
    }

    protected virtual void OnSelectionChanged(EventArgs e) {
      if (SelectionChanged != null) {
        SelectionChanged(this, e);
      }
    }

    void monthBrowser_CurrentStateChanged(object sender, EventArgs e) {
      ResetCalendar();
    }
    private void ResetCalendar() {
      int month = monthBrowser.Month;
      int year = monthBrowser.Year;
      calendar.SetMonth(year, month);
    }
  }
}
