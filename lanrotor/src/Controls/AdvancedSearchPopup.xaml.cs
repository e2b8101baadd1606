/*
 * Turns the fields of a search form into one query string and shows it as formatted text in
 * textSearchPreview. RefreshSearchText handles field changes and rebuilds the whole preview each
 * time. SearchText reads the preview back, or returns "" while the gray placeholder is shown. The
 * radio handlers store a recordset filter, and button one hands the text and filter to Search
 * handlers. The holiday field opens a calendar that accepts only holiday days and writes their
 * names, comma-separated, into the field.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using RENVATRA;
using RENVATRA.Controls;
using LANROTOR;
using LANROTOR.Data;
using LANROTOR.Data.Search;

namespace LANROTOR.Controls {
	/// <summary>Interaction logic for AdvancedSearchPopup.xaml</summary>
	public partial class AdvancedSearchPopup : PopupFrame {

		/// <summary>Standard WPF Routed Event</summary>
		public static readonly RoutedEvent TextChangedEvent = EventManager.RegisterRoutedEvent("TextChangedChanged",
			RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(AdvancedSearchPopup));

		/// <summary>
		/// Set by Reset so that clearing each field does not rebuild the preview once per field.
		/// </summary>
		private bool ignoreEvent;
		/// <summary>
		/// Placeholder shown while the form is empty; SearchText compares the first inline against
		/// this same instance.
		/// </summary>
		private Span defaultInline;
		/// <summary>
		/// Stays false until Loaded fires, so change events raised while the form is being built
		/// are ignored.
		/// </summary>
		private bool isLoaded;
		private SearchRecordsetFilter filter = SearchRecordsetFilter.Everything;

		/// <summary>Create a new instance</summary>
		public AdvancedSearchPopup() {

			// Subscribed before InitializeComponent so that Loaded is never missed.
			Loaded += AdvancedSearchPopup_Loaded;

			InitializeComponent();

			defaultInline = new Span();
			defaultInline.Foreground = Brushes.Gray;
			defaultInline.Inlines.Add(new Run("Use the form below and your advanced search will appear here"));
			textSearchPreview.Inlines.Add(defaultInline);

		}

		/// <summary>Raised when search is triggered - can cancel</summary>
		public event SearchEventHandler Search;

		/// <summary>Raised when TextChanged</summary>
		public event RoutedEventHandler TextChanged {
			add { AddHandler(TextChangedEvent, value); }
			remove { RemoveHandler(TextChangedEvent, value); }
		}

		/// <summary>Current search text</summary>
		public string SearchText {
			get {
				// A reference check on the placeholder Span, so a user typing the same words still
				// gets real text back.
				if (textSearchPreview.Inlines.FirstInline == defaultInline) {
					return "";
				}
				return textSearchPreview.Text;
			}
		}

		/// <summary>Current content/file filter</summary>
		/// <value>See <see cref="SearchRecordsetFilter"/></value>
		public SearchRecordsetFilter SearchRecordsetFilter {
			get { return filter; }
			set {
				if(filter!=value) {
					filter = value;
				}
			}
		}

		/// <summary>Clear all fields</summary>
		public void Reset() {
			// Suppression is on only while the fields are cleared; the placeholder is then
			// restored here, because RefreshSearchText did not run.
			ignoreEvent = true;
			textAllWords.SetText("");
			textExactPhrase.SetText("");
			textNor1.SetText("");
			textNor2.SetText("");
			textNor3.SetText("");
			textOr1.SetText("");
			textOr2.SetText("");
			textOr3.SetText("");
			textRangeHigh.SetText("");
			textRangeLow.SetText("");
			textScripture.SetText("");
			textHoliday.SetText("");
			ignoreEvent = false;
			textSearchPreview.Inlines.Clear();
			textSearchPreview.Inlines.Add(defaultInline);
			textAllWords.Focus();
		}

		/// <summary>Standard WPF</summary>
		public override void OnApplyTemplate() {
			base.OnApplyTemplate();
			btnOne.Content = "Search";
			btnTwo.Content = "Clear";
		}

		/// <summary>
		/// Appends terms in a fixed order: field prefix, all words, exact phrase, OR terms,
		/// scripture, range, holidays, NOT terms. For example, Titles, "grace", and OR terms "holy
		/// spirit" and "lamb" give: title:grace "holy spirit" OR lamb
		/// </summary>
		private void RefreshSearchText(object sender, RoutedEventArgs e) {
			if (ignoreEvent) {
				return;
			}
			if (!isLoaded) {
				return;
			}
			// Cleared first because the preview is rebuilt from scratch on every change.
			textSearchPreview.Inlines.Clear();
			string s = "";
			// At most one prefix is added; with none of these radios checked, all fields are
			// searched.
			if (radioOnlyAuthors.IsChecked == true) {
				s = "author:";
			} else if (radioOnlyCopyrights.IsChecked == true) {
				s = "copyright:";
			} else if (radioOnlyText.IsChecked == true) {
				s = "text:";
			} else if (radioOnlyTitles.IsChecked == true) {
				s = "title:";
			} else if (radioOnlyTopics.IsChecked == true) {
				s = "topic:";
			}
			if (s.Length > 0) {
				textSearchPreview.Inlines.Add(new Bold(new Run(s)));
			}

			s = textAllWords.Text.Trim();
			if (s.Length > 0) {
				textSearchPreview.Inlines.Add(s + " ");
			}
			s = textExactPhrase.Text.Trim();
			if (s.Length > 0) {
				textSearchPreview.Inlines.Add(new Bold(new Run("\"")));
				textSearchPreview.Inlines.Add(s);
				textSearchPreview.Inlines.Add(new Bold(new Run("\" ")));
			}
			// Empty OR boxes are dropped first, so "OR" goes only between terms that are present.
			List<string> ors = new List<string>();
			s = textOr1.Text.Trim();
			if (s.Length > 0) {
				ors.Add(s);
			}
			s = textOr2.Text.Trim();
			if (s.Length > 0) {
				ors.Add(s);
			}
			s = textOr3.Text.Trim();
			if (s.Length > 0) {
				ors.Add(s);
			}
			bool afterFirstTerm = false;
			for (int i = 0; i < ors.Count; i++) {
				if (afterFirstTerm) {
					textSearchPreview.Inlines.Add(new Bold(new Run("OR ")));
				}
				afterFirstTerm = true;
				s = ors[i];
				// Quotes are added only when a term contains a space, so a multi-word term stays
				// one phrase.
				bool needsQuotes = s.IndexOf(' ') >= 0;
				if (needsQuotes) {
					textSearchPreview.Inlines.Add(new Bold(new Run("\"")));
				}
				textSearchPreview.Inlines.Add(s);
				if (needsQuotes) {
					textSearchPreview.Inlines.Add(new Bold(new Run("\"")));
				}
				textSearchPreview.Inlines.Add(" ");
			}
			ors = new List<string>();
			// Splitting on both CR and LF leaves empty entries for CRLF pairs; the trim and length
			// check drops them, so each non-blank line becomes one OR term.
			string[] lines = textScripture.Text.Split(new char[] { '\r', '\n' });
			for (int i = 0; i < lines.Length; i++) {
				s = lines[i].Trim();
				if (s.Length > 0) {
					ors.Add(s);
				}
			}
			afterFirstTerm = false;
			for (int i = 0; i < ors.Count; i++) {
				if (afterFirstTerm) {
					textSearchPreview.Inlines.Add(new Bold(new Run("OR ")));
				}
				afterFirstTerm = true;
				textSearchPreview.Inlines.Add(ors[i]);
				textSearchPreview.Inlines.Add(" ");
			}

			// The range is written only when both ends are filled in; one end alone adds nothing.
			s = textRangeLow.Text.Trim();
			string s2 = textRangeHigh.Text.Trim();
			if (s.Length > 0 && s2.Length > 0) {
				textSearchPreview.Inlines.Add(s);
				textSearchPreview.Inlines.Add(new Bold(new Run("–")));
				textSearchPreview.Inlines.Add(s2);
				textSearchPreview.Inlines.Add(" ");
			}
			// Splitting on commas matches the ", " join in calendar_SelectionChanged. For example,
			// "Easter, Pentecost" gives holiday:("Easter" OR "Pentecost").
			string[] holidays = textHoliday.Text.Trim().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			if (holidays.Length > 0) {
				textSearchPreview.Inlines.Add(new Bold(new Run("holiday:")));
				// Parentheses are decided by the raw count of entries, before blank entries are
				// skipped in the loop below.
				if (holidays.Length > 1) {
					textSearchPreview.Inlines.Add("(");
				}
				bool afterFirstHoliday = false;
				for (int i = 0; i < holidays.Length; i++) {
					s = holidays[i].Trim();
					if (s.Length == 0) {
						continue;
					}
					if (afterFirstHoliday) {
						textSearchPreview.Inlines.Add(new Bold(new Run(" OR ")));
					}
					textSearchPreview.Inlines.Add(new Bold(new Run("\"")));
					textSearchPreview.Inlines.Add(s);
					textSearchPreview.Inlines.Add(new Bold(new Run("\"")));
					afterFirstHoliday = true;
				}
				if (holidays.Length > 1) {
					textSearchPreview.Inlines.Add(new Run(")"));
				}
			}


			// Each NOT box adds its own NOT term.
			s = textNor1.Text.Trim();
			if (s.Length > 0) {
				textSearchPreview.Inlines.Add(new Bold(new Run("NOT ")));
				textSearchPreview.Inlines.Add(s);
				textSearchPreview.Inlines.Add(" ");
			}
			s = textNor2.Text.Trim();
			if (s.Length > 0) {
				textSearchPreview.Inlines.Add(new Bold(new Run("NOT ")));
				textSearchPreview.Inlines.Add(s);
				textSearchPreview.Inlines.Add(" ");
			}
			s = textNor3.Text.Trim();
			if (s.Length > 0) {
				textSearchPreview.Inlines.Add(new Bold(new Run("NOT ")));
				textSearchPreview.Inlines.Add(s);
				textSearchPreview.Inlines.Add(" ");
			}

			// Nothing was added, so the placeholder comes back and SearchText returns "" again.
			if (textSearchPreview.Inlines.Count == 0) {
				textSearchPreview.Inlines.Add(defaultInline);
			}
			// Raised only after a full rebuild, not on ignored or early events.
			RaiseEvent(new RoutedEventArgs(TextChangedEvent));
		}

		private void AdvancedSearchPopup_Loaded(object sender, RoutedEventArgs e) {
			this.isLoaded = true;
			textAllWords.Focus();
		}

		private void radioEverything_Checked(object sender, RoutedEventArgs e) {
			this.SearchRecordsetFilter = SearchRecordsetFilter.Everything;
		}

		private void radioHymns_Checked(object sender, RoutedEventArgs e) {
			this.SearchRecordsetFilter = SearchRecordsetFilter.Hymns;
		}

		private void radioElements_Checked(object sender, RoutedEventArgs e) {
			this.SearchRecordsetFilter = SearchRecordsetFilter.Elements;
		}

		private void radioCollects_Checked(object sender, RoutedEventArgs e) {
			this.SearchRecordsetFilter = SearchRecordsetFilter.Collects;
		}

		private void radioPropers_Checked(object sender, RoutedEventArgs e) {
			this.SearchRecordsetFilter = SearchRecordsetFilter.Propers;
		}

		private void radioScripture_Checked(object sender, RoutedEventArgs e) {
			this.SearchRecordsetFilter = SearchRecordsetFilter.Scripture;
		}

		/// <summary>
		/// Invoked when the user clicks on the second button.
		/// </summary>
		/// <param name="e">Event data.</param>
		protected override void OnButtonTwoClicked(RoutedEventArgs e) {

			this.Reset();
		}

		/// <summary>
		/// Invoked when the user clicks on the first button.
		/// </summary>
		/// <param name="e">Event data.</param>
		protected override void OnButtonOneClicked(RoutedEventArgs e) {

			// Handlers get the preview text and current filter before the base handling of the
			// button runs.
			if(this.Search!=null) {
				this.Search(this, new SearchEventArgs(this.SearchText, this.SearchRecordsetFilter));
			}

			base.OnButtonOneClicked(e);
		}

		#region Holiday Stuff

		/// <summary>
		/// Focus and mouse-up both open the calendar; mouse-up reopens it when the field already
		/// has focus after a selection closed it.
		/// </summary>
		private void textHoliday_GotFocus(object sender, RoutedEventArgs e) {
			calendarPopup.IsOpen = true;
		}

		private void monthBrowser_CurrentStateChanged(object sender, EventArgs e) {
			ResetCalendar();
		}

		/// <summary>
		/// Loads the days for the month and year shown in monthBrowser, marked with the holidays of
		/// the open location's lectionary.
		/// </summary>
		private void ResetCalendar() {
			int month = monthBrowser.Month;
			int year = monthBrowser.Year;
			calendar.SetMonth(App.Instance.OpenLocation.Lectionary.Holidays, year, month);
		}

		private void calendar_SelectionChanged(object sender, EventArgs e) {
			calendarPopup.IsOpen = false;
			AssimilatingCollection<LANROTOR.Data.HolidayInstance> hIns;
			// With no selected day an empty collection is used, so the holiday field is cleared.
			if (calendar.SelectedDay == null) {
				hIns = new AssimilatingCollection<HolidayInstance>();
			} else {
				hIns = calendar.SelectedDay.HolidayInstances;
			}
			System.Text.StringBuilder names = new System.Text.StringBuilder();
			bool afterFirstHoliday = false;
			foreach (HolidayInstance instance in hIns) {
				if (afterFirstHoliday) { names.Append(", "); }
				names.Append(instance.Holiday.Name);
				afterFirstHoliday = true;
			}
			textHoliday.Text = names.ToString();
		}

		private void textHoliday_LostFocus(object sender, RoutedEventArgs e) {
			calendarPopup.IsOpen = false;
		}

		private void textHoliday_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
			calendarPopup.IsOpen = true;
		}

		/// <summary>
		/// Only holiday days can be selected; selections that are not LiturgicalCalendarDay objects
		/// are let through.
		/// </summary>
		private void calendar_BeforeDaySelected(object sender, BeforeCalendarDaySelectedEventArgs e) {
			LiturgicalCalendarDay day = e.NewSelection as LiturgicalCalendarDay;
			if (day == null) {
				return;
			}
			if (!day.IsHoliday) {
				e.Cancel = true;
				return;
			}
		}
		#endregion

	}
}
