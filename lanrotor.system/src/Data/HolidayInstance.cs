/*
 * Models one holiday falling in one lectionary year. The constructor works out the day of year
 * from the holiday's formula and then the calendar date, while names and the overridable flag are
 * computed on first use and cached in fields. Equality and hashing depend only on the holiday and
 * the year. The struct also renders itself as an XDML document: a heading with its title followed
 * by the holiday's propers for that date.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows.Media;
using RENVATRA;
using RENVATRA.Controls;
using LANROTOR.Data.Packages;
using RENVATRA.Documents;
namespace LANROTOR.Data
{
	/// <summary>
	/// Represents a specific holiday on a specific day.  Compares equal to other HolidayInstance
	/// instances with the same holiday and day.
	/// </summary>
	public struct HolidayInstance : IContent
	{
		readonly DateTime date;
		public int dayOfYear;
		readonly Holiday holiday;
		/// <summary>
		/// These fields are lazy caches filled by their getters; because this is a mutable struct,
		/// a cached value stays only on the copy the getter ran on.
		/// </summary>
		bool observed;
		Year year;
		string name;
		string displayName;
		bool? isOverridable;

		/// <summary>
		/// A default instance has a null holiday, so every getter takes its fallback: Color None,
		/// Type Occasion, Name "None", and an empty display name and title.
		/// </summary>
		public static HolidayInstance Empty = new HolidayInstance();

		/// <summary>
		/// The index is an offset from the lectionary's first year; for example, with YearOne at
		/// 2000 and index 3, Year is constructed with 2003.
		/// </summary>
		public HolidayInstance(Holiday holiday, int yearIndex)
			: this(holiday, new Year(holiday.Lectionary.YearOne + yearIndex))
		{
		}
		public HolidayInstance(Holiday holiday, Year year)
			: this()
		{
			this.holiday = holiday;
			this.year = year;

			//determine the day of the year for this selection based on the formula.
			this.dayOfYear = Holiday.EvaluateDayOfYearFormula(holiday.formula, year, false);
			// A null year gives a zero-tick DateTime, which equals DateTime.MinValue.
			if (year == null)
				this.date = new DateTime(0L);
			else
				this.date = year.FindDate(this.dayOfYear);
		}
		public bool AutoPlan
		{
			// Because Type returns Occasion for a null holiday, the default branch returns before
			// dontAutoPlan is read, so the empty instance never dereferences null here.
			get
			{
				// only seasonal days and festivals auto-plan automatically
				switch (this.Type)
				{
					case HolidayType.Seasonal:
					case HolidayType.Festival:
						break;
					default:
						return false;
				}

				// obey the "don't auto plan" setting
				if (this.holiday.dontAutoPlan)
					return false;

				return true;
			}
		}

		public LiturgicalColor Color
		{
			get
			{
				if (this.holiday == null)
					return LiturgicalColor.None;
				return this.holiday.color;
			}
		}

		public DateTime Date
		{
			get
			{
				return this.date;
			}
		}

		public string DisplayName
		{
			get
			{
				if (this.displayName == null)
				{
					if (this.holiday == null)
						this.displayName = "";
					else if (this.holiday.dynamicName.Length == 0)
						this.displayName = this.holiday.Name;
					else
						this.displayName = Holiday.EvaluateNameFormula(this.holiday.dynamicName, this.dayOfYear, this.year, false) + " [" + this.holiday.Name + "]";
				}
				return this.displayName;
			}
		}

		public Holiday Holiday
		{
			get
			{
				return this.holiday;
			}
		}

		public bool IsOverridable
		{
			get
			{
				if (this.isOverridable == null)
				{
					if (this.holiday == null)
						this.isOverridable = false;
					else
					{
						string formula = this.holiday.formula;
						// The test requires a match after position 0, ignoring case: a formula
						// ending in "-OVERRIDABLE" counts, but one that starts with "-overridable"
						// does not.
						this.isOverridable = formula.IndexOf("-overridable", StringComparison.InvariantCultureIgnoreCase) > 0;
					}
				}
				return this.isOverridable.Value;
			}
		}

		public bool Observed
		{
			get
			{
				return this.observed;
			}
			set
			{
				this.observed = value;
			}
		}

		public string Name
		{
			get
			{
				if (this.name == null)
				{
					if (this.holiday == null)
						this.name = "None";	// shouldn't happen
					else
					{
						this.name = Holiday.EvaluateNameFormula(this.holiday.fullName, this.dayOfYear, this.year, false);
						// If the full-name formula evaluates to an empty string, the name falls
						// back to DisplayName.
						if (this.name.Length == 0)
							this.name = this.DisplayName;
					}
				}
				return this.name;
			}
		}

		public string Title
		{
			get
			{
				return GetTitle(null);
			}
		}
		public HolidayType Type
		{
			get
			{
				if (this.holiday == null)
					return HolidayType.Occasion;
				return this.holiday.type;
			}
		}

		public override string ToString()
		{
			string result = this.Name;
			if (this.Observed)
				result += " (observed)";
			return result;
		}
		/// <summary>
		/// Date, observed flag and cached names are ignored, so two instances for the same holiday
		/// and year compare equal even if one is marked observed.
		/// </summary>
		public override bool Equals(object value)
		{
			if (value is HolidayInstance)
			{
				HolidayInstance otherInstance = (HolidayInstance)value;

				// the holiday identifies a specific instance, so compare those for equality
				if (this.holiday != otherInstance.holiday)
					return false;

				// both the holiday and year must be the same for an equality comparison
				if (this.year == null ? otherInstance.year != null : !this.year.Equals(otherInstance.year))
					return false;

				return true;
			}

			return false;
		}

		/// <summary>
		/// This agrees with Equals because equal instances share a holiday; the same holiday in
		/// different years gets the same hash but still compares unequal.
		/// </summary>
		public override int GetHashCode()
		{
			// just use the holiday hash...they're all unique
			if (this.holiday == null)
				return 0;
			return this.holiday.GetHashCode();
		}

		public string GetTitle(Lectionary currentLectionary)
		{
			if (this.holiday == null)
				return "";
			else
			    return this.holiday.GetTitle(date, currentLectionary);
		}

		#region ILiveDocumentNode Members

		/// <summary>
		/// The handlers are discarded, so subscribers are never notified.
		/// </summary>
		event EventHandler ILiveDocumentNode.XamlChanged
		{
			add { }
			remove {}
		}

		/// <summary>
		/// The token is not used. Writes happen between BeginChanges and CommitChanges: the title,
		/// transformed by the Heading style when that style exists, then an empty body paragraph,
		/// then each proper for this date appended through a LiturgyElementPackageEx wrapper.
		/// </summary>
		XdmlPackage ILiveDocumentNode.ToXamlPackage(FormattingToken token)
		{
			XdmlPackage package = XdmlPackage.Create(true);
			package.BeginChanges();
			PrintTextStyle ps = Globals.Preferences.Stylesheet.Values[PrintStyleNames.Heading];
			package.AppendXaml("<Heading>");
			package.AppendXaml("<Paragraph><Run>");
			package.AppendText(ps == null ? this.Title : ps.ApplyTextTransformations(this.Title));
			package.AppendXaml("</Run></Paragraph>");
			package.AppendXaml("</Heading>");
			package.AppendXaml("<Body><Paragraph></Paragraph></Body>");

			foreach (IProperPackage properPackage in this.holiday.PropersForYear[this.date])
			{
				LiturgyElementPackageEx package_ = new LiturgyElementPackageEx(properPackage);
				package_.WriteToXamlPackage(package);
			}

			package.CommitChanges();
			return package;
		}

		#endregion

		#region IXamlProvider Members

		/// <summary>
		/// Forwards with a null token, and the result is the same as the explicit ILiveDocumentNode
		/// call.
		/// </summary>
		XdmlPackage IXamlProvider.ToXamlPackage()
		{
			return ((ILiveDocumentNode)this).ToXamlPackage(null);
		}

		#endregion

		#region ICopyrightProvider Members

		/// <summary>
		/// Each call returns a new, empty collection, so a holiday instance reports no used content
		/// and no permissions.
		/// </summary>
		UsedContentPackageCollection ICopyrightProvider.GetUsedContentPackages()
		{
			return new UsedContentPackageCollection();
		}
		PermissionCollection ICopyrightProvider.Permissions
		{
			get
			{
				return new PermissionCollection();
			}
		}

		#endregion
	}

	/// <summary>
	/// Represents a list of index entries.
	/// </summary>
	public sealed class HolidayInstanceCollection : List<HolidayInstance>
	{
		public HolidayInstanceCollection()
		{
		}
	}

	public class PresentationFormattingToken : FormattingToken
	{
		public PresentationFormattingToken()
		{
		}
	}
}
