/*
 * Computes calendar facts for one Gregorian year in the constructor: its length, each month's
 * starting day number, and the dates of Easter, Ash Wednesday, the first Sunday of Lent and the
 * first Sunday of Advent. Day numbers start at 1 on 1 January, as DateTime.DayOfYear does. Months
 * 0 and 13 reach into the neighbouring years. Static helpers give day-of-year and day-of-week
 * without an instance.
 */
using System;

namespace RENVATRA
{
  public class Year
  {
    public static readonly string[] Months = new string[] { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
    public readonly int year;
    /// <summary>
    /// The index is the month number, so entry 13 is the year's length and entry 0 is -31, which
    /// lets month 0 stand for the previous December.
    /// </summary>
    public readonly int[] BaseDayOfYearOfMonths;
    //yes, I did just realize I could do a lookup table, but this was more fun.
    public static int DayOfYear(int month, int day, int year) {
      int baseDay;
      // For 1 March in a leap year this gives 59 + 1 + 1 = 61; the day is not checked against the
      // month's length.
      int delta = IsLeap(year) ? 1 : 0;
      switch (month) {
        case 1: baseDay = 0; break;
        case 2: baseDay = 31; break;
        case 3: baseDay = 59 + delta; break;
        case 4: baseDay = 90 + delta; break;
        case 5: baseDay = 120 + delta; break;
        case 6: baseDay = 151 + delta; break;
        case 7: baseDay = 181 + delta; break;
        case 8: baseDay = 212 + delta; break;
        case 9: baseDay = 243 + delta; break;
        case 10: baseDay = 273 + delta; break;
        case 11: baseDay = 304 + delta; break;
        case 12: baseDay = 334 + delta; break;
        default: return -1;
      }
      return baseDay + day;
    }
    /// <summary>
    /// Computes the Julian Day Number, counting January and February as months 13 and 14 of the
    /// previous year, then maps it so that Sunday is 0 and the value counts days forward to the
    /// next Sunday: Saturday gives 1 and Monday gives 6.
    /// </summary>
    public static int FindDayOfWeekForDate(int month, int day, int year) {
      if (month<3) {
        month = month + 12;
        year = year -1;
      }
      ++month;
      int a;
      int c = year / 100;
      int d = c >> 2;
      int e = 2-c+d;
      int julianDayYear = year + 4716;
      int g = julianDayYear *1461;
      int h = g >> 2;
      int i = (month *306001) / 10000;
      a = e + day + h + i -1524;
      return 6 - a % 7;
    }
    protected DateTime easter;
    protected DateTime ashWednesday;
    protected DateTime adventOne;
    protected DateTime lentOne;
    protected int length;

    private static bool IsLeap(int year) {
      // found at http://en.wikipedia.org/wiki/Leap_year
      //If the year is evenly divisible by 4, go to step 2. Otherwise, go to step 5.
      //If the year is evenly divisible by 100, go to step 3. Otherwise, go to step 4.
      //If the year is evenly divisible by 400, go to step 4. Otherwise, go to step 5.
      //The year is a leap year (it has 366 days).
      //The year is not a leap year (it has 365 days).
      if (year % 100 == 0) {
        if (year %400 ==0) {
          return true;
        } else {
          return false;
        }
      } else if (year % 4 == 0) {
        return true;
      } else {
        return false;
      }
    }
    public Year(int year) {
      this.year = year;
      this.length = GetLength(year);
      int delta = length - 365;
      //base day of year of month.  -31 is for the convenience of
      //DayOfYear(2,2) == 33
      BaseDayOfYearOfMonths = new int[] {-31,0,31,59+delta,90+delta,120+delta,
                                      151+delta,181+delta,212+delta,
                                      243+delta,273+delta,304+delta,
                                      334+delta,365+delta};

      this.easter = FindEaster(year);
      // Easter.DayOfYear uses this class's 1-based numbering, so 46 days earlier is Ash Wednesday
      // and 4 days after that is the following Sunday; FindDate needs BaseDayOfYearOfMonths filled
      // first.
      this.ashWednesday = FindDate(Easter.DayOfYear - 46);
      this.lentOne = FindDate(AshWednesday.DayOfYear + 4);
      
      this.adventOne = FindAdventOne(year);
    } 

    public DateTime Easter {get {return easter;}} 

    public DateTime AdventOne {get { return adventOne;}}
    public DateTime AshWednesday { get { return ashWednesday; } }
    public DateTime LentOne { get { return lentOne; } }
    public int Length {get { return this.length;}}
    public bool IsLeapYear {get {return this.length==366;}}


    public override bool Equals(object that) {
      return Equals(that as Year);
    }
    public bool Equals(Year that) {
      if (that == null) {
        return false;
      }
      return year.Equals(that.year);
    }

    public override int GetHashCode() {
      return year;
    }


    public int GetLengthOfMonth(int month) {

      switch (month) {
        case 1: return 31;
        case 2: return 28 + (Length - 365); //deal with leap
        case 3: return 31;
        case 4: return 30;
        case 5: return 31;
        case 6: return 30;
        case 7: return 31;
        case 8: return 31;
        case 9: return 30;
        case 10: return 31;
        case 11: return 30;
        case 12: return 31;
        default: throw (new ArgumentException("Invalid month"));

      }
    }
    
    
    public int FindDayOfYear(int month, int day) {
      // Months 0 and 13 pass this check: month 0, day 31 gives 0, which FindDate turns into 31
      // December of the previous year.
      if (month < 0 || month > 13) {
        return -1;
      }
      return BaseDayOfYearOfMonths[month] + day;
    }
    
    public int FindDayOfYear(string phrase) {
            
      
      return -1;
    }

    public int FindDayOfWeek(int month, int day) {
      return FindDayOfWeek(year, month, day);
    }
    public DateTime FindDate(int dayOfYear) {
      int resultYear = year;
      int resultMonth;
      int resultDay;
      int month = 1;
      //Figure out the month.
      for (; month < 14; month++) {
        if (BaseDayOfYearOfMonths[month] >= dayOfYear) {
          break;
        }
      }
      month--;
      //Now the delta plus
      resultDay = dayOfYear - BaseDayOfYearOfMonths[month];
      resultMonth = month;
      //If we're between years, make adjustments so DateTime behaves
      if (month == 0) {
        resultMonth = 12;
        resultYear--;
      }
      if (month == 13) {
        resultMonth = 1;
        resultYear++;
      }
      return new DateTime(resultYear, resultMonth, resultDay);

    }
    public bool IsDateInAdvent(int month, int day) {
      return IsDateInAdvent(FindDayOfYear(month, day));
    }
    public bool IsDateInAdvent(int dayOfYear) {
      // Inclusive from the first Sunday of Advent through the day number of 24 December.
      return dayOfYear >= adventOne.DayOfYear &&
             dayOfYear <= FindDayOfYear(12, 24);
    }
    public bool IsDateInLent(int month, int day) {
      return IsDateInLent(FindDayOfYear(month, day));
    }
    public bool IsDateInLent(int dayOfYear) {
      int easterDOY = Easter.DayOfYear;
      // Inclusive from Ash Wednesday's day number (Easter minus 46) through Easter itself.
      return dayOfYear >= easterDOY - 46 &&
             dayOfYear <= easterDOY;
    }
    public static int FindDayOfWeek(int year, int month, int day) {
      // Folds months 0 and 13 into the adjacent years, matching the 0 to 13 range that the
      // instance tables accept.
      if (month == 0) {
        month = 12;
        year--;
      }
      if (month == 13) {
        month = 1;
        year++;
      }
      return FindDayOfWeekForDate(month, day, year);
    }
    private static DateTime FindEaster(int year) {
      int month;
      int day;
      int century = year / 100;
      // The year's place in the 19-year lunar cycle, together with century corrections, yields the
      // paschal full moon as a count of days after 21 March.
      int lunarCycleYear = year % 19;
      int centuryCorrection = (century - 17) / 25;
      int sigmaTimesPhi = century - (century / 4) - ( (century - centuryCorrection) / 3) + (19 * lunarCycleYear) + 15;
      int paschalMoon = sigmaTimesPhi % 30;
      int tempModifier = paschalMoon / 28;//Tr
      int daysFromMarch21ToFirstFullMoon
         = paschalMoon - (tempModifier * (1 - (tempModifier * (29 / (paschalMoon + 1)) * ((21 - lunarCycleYear) / 11))));

      int lambda = year + (year / 4) + daysFromMarch21ToFirstFullMoon + 2 - century + (century / 4);

      // Subtracting the weekday term moves to the Sunday after that full moon, expressed as days
      // after 28 March, so the value can be negative, down to -6 for 22 March.
      int firstPossibleSundayAfter21March = (daysFromMarch21ToFirstFullMoon - (lambda % 7));

      // Values below 4 stay in March with day L + 28; from 4 up the month is April and the day is
      // L - 3, so 0 gives 28 March and 4 gives 1 April.
      month = 3 + ((firstPossibleSundayAfter21March + 40) / 44);

      day = firstPossibleSundayAfter21March + 28 - (31 * (month / 4));

      return new DateTime(year, month, day);
    }
    private static DateTime FindAdventOne(int year) {
      DateTime newy = new DateTime(year, 12, 25);//Date of christmas
      int xmasDayOfWeek= FindDayOfWeek(year, 12, 25);
      // Steps back to the Sunday before Christmas (a full week when Christmas is itself a Sunday,
      // because the day-of-week value is then 0), then three more weeks to reach the fourth Sunday
      // before it.
      int offset = 7-xmasDayOfWeek;
      newy = newy.AddDays(-offset);
      newy = newy.AddDays(-21);//21 days

      return newy;
    }
    private static int GetLength(int year) {
      // Same leap rule as IsLeap: century years are leap years only when divisible by 400.
      if (year % 100 == 0) {
        if (year % 400 == 0) {
          return 366;
        } else {
          return 365;
        }
      } else if (year % 4 == 0) {
        return 366;
      } else {
        return 365;
      }
    }


  }
}
