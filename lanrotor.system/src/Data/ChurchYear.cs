/*
 * Holds one calendar year's holiday instances as a single list sorted by day of year, and answers
 * range, month, season and default-service queries over it. The constructor asks each non-occasion
 * holiday for its instance in this year and, near the year's edges, in the neighbouring years,
 * shifting those day numbers to lie before day 1 or past the year's end. AddInstanceToList keeps
 * the order and settles clashes between seasonal instances on one day. GetDefaultServicesInMonth
 * turns month matches and weekly midweek dates into Service objects.
 */
namespace LANROTOR.Data
{
	using System;
	using System.Collections.Generic;
	using RENVATRA;

	public sealed class ChurchYear : Year, System.Collections.IEnumerable
	{
		private HolidayInstanceCollection holidayList;

		internal ChurchYear(int year, Holidays holidays)
			: base(year)
		{
			this.holidayList = new HolidayInstanceCollection();
			HolidayInstance instance;
			Year previousYear = new Year(this.year - 1);
			Year nextYear = new Year(this.year + 1);

			foreach (Holiday holiday in holidays)
			{
				if (holiday.type != HolidayType.Occasion)
				{
					instance = holiday.GetInstance(this);
					this.AddInstanceToList(instance, ref this.holidayList);

					// early in the year: also add the occurrence at the start of next year
					if (instance.dayOfYear < 31)
					{
						instance = holiday.GetInstance(nextYear);
						if (instance.dayOfYear < 10)
						{
							// Next year's day is shifted by this year's length: day 6 of next
							// year, after a 365-day year, becomes 371.
							instance.dayOfYear = instance.dayOfYear + this.Length;
							this.AddInstanceToList(instance, ref this.holidayList);
						}
					}

					// late in the year: also add the occurrence at the end of last year
					if (instance.dayOfYear > 334)
					{
						instance = holiday.GetInstance(previousYear);
						if (instance.dayOfYear > 355)
						{
							// The previous year's day is shifted back by that year's length: day
							// 360 of a 366-day year becomes -6.
							instance.dayOfYear = instance.dayOfYear - previousYear.Length;
							this.AddInstanceToList(instance, ref this.holidayList);
						}
					}
				}
			}
		}

		internal ChurchYear(DateTime date, Holidays holidays)
			: this(date.Year, holidays)
		{
		}

		// this function checks for overridability
		private void AddInstanceToList(HolidayInstance instance, ref HolidayInstanceCollection holidayList)
		{
			int i;
			bool add = true;

			// Only seasonal instances compete. An overridable one already on the same day is
			// replaced in place, which keeps the list sorted; otherwise an overridable newcomer is
			// dropped. When neither is overridable, both stay, and other types are always added.
			if (instance.Type == HolidayType.Seasonal)
			{
				for (i = 0; i < holidayList.Count; i++)
				{
					HolidayInstance inst = holidayList[i];
					if (inst.Type == HolidayType.Seasonal && inst.dayOfYear == instance.dayOfYear)
					{
						if (inst.IsOverridable)
						{
							holidayList[i] = instance;
							add = false;
							break;
						}
						else if (instance.IsOverridable)
						{
							add = false;
							break;
						}
					}
				}
			}

			if (add == true)
			{
				// Inserts before the first later day, so equal days keep arrival order: into days
				// 3, 10, 10, 20 a new 10 goes at index 3.
				for (i = 0; i < holidayList.Count; i++)
				{
					if (instance.dayOfYear < holidayList[i].dayOfYear)
					{
						holidayList.Insert(i, instance);
						return;
					}
				}

				holidayList.Add(instance);
			}
		}

		/// <summary>
		/// Index follows the sorted list, so index 0 is the earliest day, possibly a shifted one
		/// before day 1.
		/// </summary>
		public HolidayInstance this[int index]
		{
			get
			{
				return this.holidayList[index];
			}
		}

		public int Count
		{
			get
			{
				return this.holidayList.Count;
			}
		}

		public HolidayInstanceCollection GetHolidaysInRange(DateTime date, int range)
		{
			// Only dates in this calendar year are accepted. The day-of-year overload has no such
			// check, so shifted day numbers can be queried through it.
			if (date.Year != this.year)
				throw new Exception("'date' is not in this year");

			return this.GetHolidaysInRange(date.DayOfYear, range);
		}
		public HolidayInstanceCollection GetHolidaysInRange(int dayOfYear, int range)
		{
			// function variables
			HolidayInstanceCollection instanceCollection = new HolidayInstanceCollection();
			HolidayInstance instance;

			// check all holidays for range
			for (int i = 0; i < this.holidayList.Count; i++)
			{
				instance = this.holidayList[i];
				// The window is inclusive on both ends: day 100 with range 3 matches 97 through
				// 103, and range 0 matches only that day. Null and Holiday.Empty entries are
				// skipped.
				if (instance.Holiday != null
					&& instance.Holiday != Holiday.Empty
					&& instance.dayOfYear >= dayOfYear - range
					&& instance.dayOfYear <= dayOfYear + range)
				{
					instanceCollection.Add(instance);
				}
			}

			// return values
			return instanceCollection;
		}

		public HolidayInstanceCollection GetHolidaysInMonth(int month)
		{
			// function variables
			HolidayInstanceCollection instanceCollection = new HolidayInstanceCollection();

			// get range
			int startRange = this.FindDayOfYear(month, 0);
			int endRange = startRange + this.GetLengthOfMonth(month);

			// check all holidays in list
			foreach (HolidayInstance instance in this)
			{
				// Matches days after startRange, up to and including endRange.
				if (instance.dayOfYear > startRange && instance.dayOfYear <= endRange)
				{
					instanceCollection.Add(instance);
				}
			}

			// return values
			return instanceCollection;
		}

		public List<Service> GetDefaultServicesInMonth(int month, Location location, Services services)
		{
			// function variables
			List<Service> list = new List<Service>();
			DateTime date;
			Service service;

			// get starting weekday
			int day;
			// A result of 7 folds to 0, so weekday runs 0 to 6; if FindDayOfWeek returns 3,
			// weekday is 4.
			int weekday = 7 - this.FindDayOfWeek(month, 1);
			if (weekday == 7)
				weekday = 0;

			// get all holidays in this month
			HolidayInstanceCollection instanceCollection = this.GetHolidaysInMonth(month);
			foreach (var instance in instanceCollection)
			{
				// only add services for auto-planned days
				if (instance.AutoPlan)
				{
					// get date from day of year
					date = this.FindDate(instance.dayOfYear);

					// create instance
					service = Service.Create(date, instance, location);
					// Holiday services come first in the list, followed by Advent and then Lent
					// midweek services, so the list is not in date order.
					list.Add(service);
				}
			}

			// find starting day
			day = (int)location.midweekDay + 1 - weekday;
			// A start of zero or less moves one week later: midweekDay 3 with weekday 4 gives 0,
			// so the first date is day 7, and later dates step by seven.
			if (day <= 0)
				day += 7;

			// loop through days
			while (day <= this.GetLengthOfMonth(month))
			{
				DateTime serviceDate;
				TimeSpan sinceSeasonStart;
				int weekNumber;
				int holidayDayOfYear;
				HolidayInstanceCollection dayHolidays;
				HolidayInstance holiday;
				if (this.IsDateInAdvent(month, day))
				{
					serviceDate = new DateTime(this.year, month, day);
					sinceSeasonStart = new TimeSpan(serviceDate.Ticks - this.AdventOne.Ticks);
					// Ten days after Advent One gives 10 / 7 + 1 = week 2.
					weekNumber = sinceSeasonStart.Days / 7 + 1;
					// Attaches the holiday that falls exactly midweekDay days earlier, or
					// HolidayInstance.Empty if there is none on that day.
					holidayDayOfYear = serviceDate.DayOfYear - (int)location.midweekDay;
					dayHolidays = this.GetHolidaysInRange(holidayDayOfYear, 0);
					holiday = (dayHolidays.Count == 0) ? HolidayInstance.Empty : dayHolidays[0];
					service = Service.Create(serviceDate, holiday, location);
					service.Name = "Advent " + weekNumber + " Midweek Service";
					service.PotentialTimes = location.midweekTimes;
					service.ServiceTimes = location.midweekTimes;
					service.SetLiturgy(location.AdventLiturgy);
					list.Add(service);
				}

				day += 7;
			}

			// find starting day
			day = (int)location.midweekDay + 1 - weekday;
			// The Lent pass starts again from the same first date as the Advent pass.
			if (day <= 0)
				day += 7;

			// loop through days
			while (day <= this.GetLengthOfMonth(month))
			{
				DateTime serviceDate;
				TimeSpan sinceSeasonStart;
				int weekNumber;
				int holidayDayOfYear;
				HolidayInstanceCollection dayHolidays;
				HolidayInstance holiday;
				if (this.IsDateInLent(month, day))
				{
					int dayOfYear = this.FindDayOfYear(month, day);
					// Only dates strictly after Lent One and before the day a week after Easter
					// get a Lent midweek service.
					if (dayOfYear > this.LentOne.DayOfYear)
					{
						if (dayOfYear < this.Easter.DayOfYear + 7)
						{
							serviceDate = new DateTime(this.year, month, day);
							sinceSeasonStart = new TimeSpan(serviceDate.Ticks - this.LentOne.Ticks);
							weekNumber = sinceSeasonStart.Days / 7 + 1;
							holidayDayOfYear = dayOfYear - (int)location.midweekDay;
							dayHolidays = this.GetHolidaysInRange(holidayDayOfYear, 0);
							holiday = (dayHolidays.Count == 0) ? HolidayInstance.Empty : dayHolidays[0];
							service = Service.Create(serviceDate, holiday, location);
							service.Name = "Lent " + weekNumber + " Midweek Service";
							service.PotentialTimes = location.midweekTimes;
							service.ServiceTimes = location.midweekTimes;
							service.SetLiturgy(location.LentenLiturgy);
							list.Add(service);
						}
					}
				}

				day += 7;
			}

			// return values
			return list;
		}

		public Season GetSeasonOfDate(DateTime date)
		{
			if (this.year != date.Year)
				throw new ArgumentException("This date does not occur during this year");

			int dayOfYear = this.FindDayOfYear(date.Month, date.Day);
			// Thresholds are tested in order, each season ending the day before the next starts.
			// With Easter on day 100: Epiphany runs to day 53, Lent from 54 to 99, Easter from 100
			// to 148, Pentecost until Advent One, Advent until December 24, then Christmas.
			int christmasStartDayOfYear = 6;
			if (dayOfYear < christmasStartDayOfYear)
				return Season.Christmas;

			int easterDayOfYear = this.FindDayOfYear(this.easter.Month, this.easter.Day);
			int epiphanyStartDayOfYear = easterDayOfYear - 46;	// ASh
			if (dayOfYear < epiphanyStartDayOfYear)
				return Season.Epiphany;

			int lentStartDayOfYear = easterDayOfYear;
			if (dayOfYear < lentStartDayOfYear)
				return Season.Lent;

			int easterStartDayOfYear = easterDayOfYear + 49;	// pentecost
			if (dayOfYear < easterStartDayOfYear)
				return Season.Easter;

			int pentecostStartDayOfYear = this.FindDayOfYear(adventOne.Month, adventOne.Day);
			if (dayOfYear < pentecostStartDayOfYear)
				return Season.Pentecost;

			int adventStartDayOfYear = this.FindDayOfYear(12, 25);
			if (dayOfYear < adventStartDayOfYear)
				return Season.Advent;

			return Season.Christmas;
		}

		#region IEnumerable Members

		/// <summary>
		/// Enumerates in day order, including the shifted instances from neighbouring years.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.holidayList.GetEnumerator();
		}

		#endregion
	}
}
