/*
 * Holds a holiday record of a lectionary module and evaluates the text formulas that place a
 * holiday on a day of the year and build its dynamic name. Stored strings are converted to Season,
 * LiturgicalColor and ProperIndexer values in PreLoadField and back in PreSaveField, while the
 * holiday's type decides which shared Category it appears under. Clone, Delete and Revert carry
 * the same operation over to the suggestions in the lectionary's Suggestions set that reference
 * this holiday's id. Date formulas such as "second sunday before christmas" are parsed by
 * EvaluateDayOfYearFormula against a RENVATRA.Year, and brace templates are expanded by
 * EvaluateNameFormula; the Assert methods run these with exceptions on and return the exception
 * instead of throwing it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RENVATRA;
using RENVATRA.Data;
using RENVATRA.Controls;
using LANROTOR.Data.Indexing;

namespace LANROTOR.Data
{
    public sealed class Holiday : ModuleRecordBase<Holiday, Holidays>
    {
        #region Data
        /// <summary>
        /// Field layout for the holiday table; season and color are stored as strings of up to 20
        /// characters and turned into objects on load, and propers is an unbounded string holding
        /// the serialized ProperIndexer.
        /// </summary>
        private static RecordFieldSchema[] _schema = new RecordFieldSchema[] 
        { 
            new RecordFieldSchema("id", typeof(Guid), true, false),
            new RecordFieldSchema("created3", typeof(Int64)),
            new RecordFieldSchema("createdBy", typeof(string), 50),
            new RecordFieldSchema("modified3", typeof(Int64)),
            new RecordFieldSchema("modifiedBy", typeof(string), 50),
            new RecordFieldSchema("position", typeof(int)),
            new RecordFieldSchema("type", typeof(int)),
            new RecordFieldSchema("name", typeof(string), 150),
            new RecordFieldSchema("fullName", typeof(string), 150),
            new RecordFieldSchema("dynamicName", typeof(string), 150),
            new RecordFieldSchema("alternateName", typeof(string), 150),
            new RecordFieldSchema("formula", typeof(string), 150),
            new RecordFieldSchema("season", typeof(string), 20),
            new RecordFieldSchema("color", typeof(string), 20),
            new RecordFieldSchema("liturgyID", typeof(Guid)),
            new RecordFieldSchema("constantPropers", typeof(bool)),
            new RecordFieldSchema("dontAutoPlan", typeof(bool)),
            new RecordFieldSchema("propers", typeof(string)),
        };

        protected override RecordFieldSchema[] schema
        {
            get { return _schema; }
        }

        public static Holiday Empty;

        /// <summary>
        /// The shared placeholder holiday returned by Holidays.GetDefaults; its id is Guid.Empty
        /// and it is an occasion, so its Category is the Occasions group.
        /// </summary>
        static Holiday()
        {
            Empty = CreateDefault();
            Empty.id = Guid.Empty;
            Empty.type = HolidayType.Occasion;
            Empty.Name = "None";
            Empty.dynamicName = "None";
            Empty.fullName = "None";
        }
        #endregion

        #region Data 2.0
        /// <summary>
        /// A missing or non-integer stored value reads as Festival rather than as the enum's
        /// default, so a record with no stored type lands in the Festivals category.
        /// </summary>
        public HolidayType type
        {
            get { return (this["type"] is int) ? (HolidayType)(Int32)this["type"] : HolidayType.Festival; }
            set { this["type"] = (int)value; }
        }
        /// <summary>
        /// Same rule as the other string setters: null becomes empty and text past 150 characters
        /// is cut off; the getter returns null when the field holds no string.
        /// </summary>
        public string dynamicName
        {
            get { return this["dynamicName"] as string; }
            set
            {
                if (value == null)
                    value = "";

                if (value.Length > 150)
                    value = value.Substring(0, 150);

                this["dynamicName"] = value;
            }
        }
        public string fullName
        {
            get { return this["fullName"] as string; }
            set
            {
                if (value == null)
                    value = "";

                if (value.Length > 150)
                    value = value.Substring(0, 150);

                this["fullName"] = value;
            }
        }
        public string alternateName
        {
            get { return this["alternateName"] as string; }
            set
            {
                if (value == null)
                    value = "";

                if (value.Length > 150)
                    value = value.Substring(0, 150);

                this["alternateName"] = value;
            }
        }
        public string formula
        {
            get { return this["formula"] as string; }
            set
            {
                if (value == null)
                    value = "";

                if (value.Length > 150)
                    value = value.Substring(0, 150);

                this["formula"] = value;
            }
        }
        /// <summary>
        /// Season and color hold parsed objects at run time; PreLoadField builds them from their
        /// stored names and PreSaveField turns them back into strings.
        /// </summary>
        public Season season
        {
            get { return this["season"] as Season; }
            set { this["season"] = value; }
        }
        public LiturgicalColor color
        {
            get { return this["color"] as LiturgicalColor; }
            set { this["color"] = value; }
        }
        public Guid liturgyID
        {
            get { return (this["liturgyID"] is Guid) ? (Guid)this["liturgyID"] : Guid.Empty; }
            set { this["liturgyID"] = value; }
        }
        public bool constantPropers
        {
            get { return (this["constantPropers"] != null) ? (Boolean)this["constantPropers"] : false; }
            set { this["constantPropers"] = value; }
        }
        public bool dontAutoPlan
        {
            get { return (this["dontAutoPlan"] is bool) ? (Boolean)this["dontAutoPlan"] : false; }
            set { this["dontAutoPlan"] = value; }
        }
        /// <summary>
        /// Holds the ProperIndexer that PreLoadField built from the stored propers text using the
        /// lectionary's series length.
        /// </summary>
        public ProperIndexer PropersForYear
        {
            get { return (ProperIndexer)this["propers"]; }
        }
        #endregion

        #region Public Members
        /// <summary>
        /// Resolved on every read by looking the stored liturgyID up in the global module list;
        /// assigning null clears the id to Guid.Empty.
        /// </summary>
        public Liturgy Liturgy
        {
            get { return Globals.Modules.FindLiturgy(this.liturgyID); }
            set { this.liturgyID = (value == null) ? Guid.Empty : value.id; }
        }

        /// <summary>
        /// Category is derived from type, not stored. Seasonal and any type outside the other three
        /// map to the Seasonal group, and setting any category other than the four holiday groups
        /// leaves type unchanged.
        /// </summary>
        public override Category Category
        {
            get
            {
                switch (this.type)
                {
                    case HolidayType.Festival: return Category.HolidayFestival;
                    case HolidayType.Occasion: return Category.HolidayOccasion;
                    case HolidayType.Secular: return Category.HolidaySecular;
                    default: return Category.HolidaySeasonal;
                }
            }
            set
            {
                if (value == Category.HolidaySeasonal)
                    this.type = HolidayType.Seasonal;
                else if (value == Category.HolidayFestival)
                    this.type = HolidayType.Festival;
                else if (value == Category.HolidayOccasion)
                    this.type = HolidayType.Occasion;
                else if (value == Category.HolidaySecular)
                    this.type = HolidayType.Secular;
            }
        }

        /// <summary>
        /// Null when the record is not attached to a recordset.
        /// </summary>
        public Lectionary Lectionary
        {
            get
            {
                Holidays recordset = this.Recordset;
                return (recordset == null) ? null : recordset.Lectionary;
            }
        }

        public override string ToString()
        {
            return this.ToString(false);
        }

        /// <summary>
        /// With includeLectionary, the owning module's name is appended in parentheses after the
        /// holiday name.
        /// </summary>
        public string ToString(bool includeLectionary)
        {
            string title = this.Name;
            if (includeLectionary)
                title += " (" + this.Module.Name + ")";
            return title;
        }

        /// <summary>
        /// Converts the date into the lectionary's series index first, then formats it with the int
        /// overload.
        /// </summary>
        public string GetTitle(DateTime date, Lectionary currentLectionary)
        {
            return GetTitle(this.Lectionary.GetIndexForDate(date), currentLectionary);
        }

        /// <summary>
        /// Example with a three-year series: index 0 becomes 1 and prints "year A", and index 2
        /// prints "year C"; a series of length 1 prints no year letter. The " - Current" tag needs
        /// the very same lectionary object and the incremented year equal to its CurrentYear.
        /// </summary>
        public string GetTitle(int year, Lectionary currentLectionary)
        {
            year++; // LANROTORYearSeries actually begins at 0, which is confusing.  Let's just pretend people don't know how to count to '0'.

            StringBuilder sb = new StringBuilder();
            sb.Append(this.Name);
            // The owning module is cast to Lectionary, so this overload expects the holiday to
            // belong to one.
            Lectionary lectionary = (Lectionary)this.Module;
            sb.Append(" (");
            sb.Append(lectionary.Name);
            if (lectionary.SeriesLength > 1)
            {
                sb.Append(", year ");
                sb.Append((char)('A' + year - 1));
            }

            if (currentLectionary != null &&
                lectionary == currentLectionary &&
                year == currentLectionary.CurrentYear)
            {
                sb.Append(" - Current");
            }

            sb.Append(")");

            return sb.ToString();
        }

        /// <summary>
        /// After the base clone, each suggestion tied to the original id gets a copy attached to
        /// the new holiday and added to the same Suggestions set; a holiday with no module is
        /// cloned alone.
        /// </summary>
        public override Holiday Clone()
        {
            Holiday holiday = base.Clone();

            Guid originalID = this.id;
            Guid newID = holiday.id;

            if (this.Module != null)
            {
                Suggestions suggestions = this.Lectionary.Suggestions;
                Suggestion record;
                for (int i = 0; i < suggestions.Count; i++)
                {
                    if (suggestions[i].holidayID.Equals(originalID))
                    {
                        record = suggestions[i].Clone();
                        record.Holiday = holiday;
                        suggestions.Add(record);
                    }
                }
            }

            return holiday;
        }

        /// <summary>
        /// Deletes the holiday's suggestions before the holiday itself.
        /// </summary>
        public override void Delete()
        {
            if (this.Module != null)
            {
                Guid originalID = this.id;
                Suggestions suggestions = this.Lectionary.Suggestions;
                // i advances only past suggestions that are kept; after a Delete the same slot is
                // examined again.
                for (int i = 0; i < suggestions.Count; )
                {
                    if (suggestions[i].holidayID.Equals(originalID))
                        suggestions[i].Delete();
                    else
                        i++;
                }
            }
            base.Delete();
        }
        #endregion

        /// <summary>
        /// Reverts every suggestion referencing this holiday, then the holiday.
        /// </summary>
        public override void Revert()
        {
            if (this.Module != null)
            {
                Guid originalID = this.id;
                Suggestions suggestions = this.Lectionary.Suggestions;
                for (int i = 0; i < suggestions.Count; i++)
                    if (suggestions[i].holidayID.Equals(originalID))
                        suggestions[i].Revert();
            }
            base.Revert();
        }

        /// <summary>
        /// Gives "ModuleName\Type" when Holidays.IncludeLectionaryInCategory is on and the holiday
        /// has a module, otherwise just the type name such as "Festival".
        /// </summary>
        public string GetCategory()
        {
            string category = "";
            if (Holidays.IncludeLectionaryInCategory && this.Module != null)
                category = this.Module.Name + "\\";
            category += this.type.ToString();
            return category;
        }

        #region Before and After formula evaluation
        /// <summary>
        /// Empty marks a formula with neither "before" nor "after", that is, a bare base date.
        /// </summary>
        private enum Preposition
        {
            Before,
            After,
            Empty,
        }

        /// <summary>
        /// Caches a Year for today's calendar year and rebuilds it the first time it is read after
        /// the year changes; EvaluateFormulaForDate and AssertDateFormulaIsValid use it.
        /// </summary>
        private static RENVATRA.Year ThisYear
        {
            get
            {
                if (_thisYear == null || _thisYear.year != DateTime.Today.Year)
                    _thisYear = new RENVATRA.Year(DateTime.Today.Year);
                return _thisYear;
            }
        }
        private static RENVATRA.Year _thisYear = null;

        /// <summary>
        /// Indexed by the number itself, so Ordinals[3] is "Third"; the table stops at
        /// twenty-eight.
        /// </summary>
        private static readonly string[] Ordinals = new string[]
        {
            "", "First", "Second", "Third", "Fourth", "Fifth", "Sixth", "Seventh", "Eighth", "Ninth", "Tenth",
            "Eleventh", "Twelfth", "Thirteenth", "Fourteenth", "Fifteenth", "Sixteenth", "Seventeenth", "Eighteenth",
            "Nineteenth", "Twentieth", "Twenty-first", "Twenty-second", "Twenty-third", "Twenty-fourth",
            "Twenty-fifth", "Twenty-sixth", "Twenty-seventh", "Twenty-eighth"
        };

        /// <summary>
        /// Accepts "first" through "fortieth" in lowercase and returns -1 for anything else.
        /// </summary>
        private static int TranslateOrdinal(string ordinal)
        {
            switch (ordinal.Trim())
            {
                case "first": return 1;
                case "second": return 2;
                case "third": return 3;
                case "fourth": return 4;
                case "fifth": return 5;
                case "sixth": return 6;
                case "seventh": return 7;
                case "eighth": return 8;
                case "ninth": return 9;
                case "tenth": return 10;
                case "eleventh": return 11;
                case "twelfth": return 12;
                case "thirteenth": return 13;
                case "fourteenth": return 14;
                case "fifteenth": return 15;
                case "sixteenth": return 16;
                case "seventeenth": return 17;
                case "eighteenth": return 18;
                case "nineteenth": return 19;
                case "twentieth": return 20;
                case "twenty-first": return 21;
                case "twenty-second": return 22;
                case "twenty-third": return 23;
                case "twenty-fourth": return 24;
                case "twenty-fifth": return 25;
                case "twenty-sixth": return 26;
                case "twenty-seventh": return 27;
                case "twenty-eighth": return 28;
                case "twenty-ninth": return 29;
                case "thirtieth": return 30;
                case "thirty-first": return 31;
                case "thirty-second": return 32;
                case "thirty-third": return 33;
                case "thirty-fourth": return 34;
                case "thirty-fifth": return 35;
                case "thirty-sixth": return 36;
                case "thirty-seventh": return 37;
                case "thirty-eighth": return 38;
                case "thirty-ninth": return 39;
                case "fortieth": return 40;
                default: return -1;
            }
        }

        /// <summary>
        /// Lowercase names map to 0 for Sunday through 6 for Saturday; -1 marks an unknown word.
        /// </summary>
        private static int TranslateWeekday(string weekday)
        {
            switch (weekday.Trim())
            {
                case "sunday": return 0;
                case "monday": return 1;
                case "tuesday": return 2;
                case "wednesday": return 3;
                case "thursday": return 4;
                case "friday": return 5;
                case "saturday": return 6;
                default: return -1;
            }
        }

        /// <summary>
        /// Returns the index that year.FindDayOfYear gives for the base date, shifted by the
        /// relative phrase, or -1 on any parse failure when throwExceptions is false.
        /// </summary>
        internal static int EvaluateDayOfYearFormula(string formula, RENVATRA.Year year, bool throwExceptions)
        {
            if (year == null)
            {
                if (throwExceptions)
                    throw new ArgumentException("You must specify a year for which to evaluate this formula", "year");
                return -1;
            }

            // Lowercasing first lets the ordinal, weekday and base-date lookups match their
            // lowercase literals whatever the formula's casing.
            formula = formula.ToLower();

            // as of 2.834.06 "-overridable" is deprecated, and should be removed from any holiday formulas.
            formula = formula.Replace("-overridable", "");

            // "before" is checked first, so a formula containing both words splits at "before";
            // with neither word the whole formula is the base date and there is no relative
            // phrase.
            int splitIndex = formula.IndexOf("before");
            int prepositionLength = 6;
            Preposition preposition = Preposition.Before;
            if (splitIndex == -1)
            {
                splitIndex = formula.IndexOf("after");
                prepositionLength = 5;
                preposition = Preposition.After;
                if (splitIndex == -1)
                {
                    splitIndex = 0;
                    prepositionLength = 0;
                    preposition = Preposition.Empty;
                }
            }
            string relativePhrase = "";
            if (preposition != Preposition.Empty)
                relativePhrase = formula.Substring(0, splitIndex).Trim();
            // For "first sunday after easter", splitIndex is 13 and prepositionLength 5, giving
            // relative phrase "first sunday" and base "easter".
            string baseDatePhrase = formula.Substring(splitIndex + prepositionLength).Trim();

            int month = -1;
            int day = -1;
            // Easter comes from the Year object and so varies by year; Christmas and Epiphany are
            // fixed; anything else must be a month name and a day number.
            switch (baseDatePhrase)
            {
                case "easter":
                    month = year.Easter.Month;
                    day = year.Easter.Day;
                    break;
                case "christmas":
                    month = 12;
                    day = 25;
                    break;
                case "epiphany":
                    month = 1;
                    day = 6;
                    break;
                default:
                    if (TryParseDate(baseDatePhrase, out month, out day) == false)
                    {
                        if (throwExceptions)
                            throw new Exception("The phrase '" + baseDatePhrase + "' is not recognizable as a date.  A month and a day is expected here: such as 'February 24' or '2/24'.");
                        return -1;
                    }
                    break;
            }

            int baseIndex = year.FindDayOfYear(month, day);
            int baseWeekday = year.FindDayOfWeek(month, day);

            // With no relative phrase the base date's index is returned directly, so "christmas"
            // alone gives the index of December 25.
            if (preposition == Preposition.Empty)
                return baseIndex;

            // The relative phrase is split at its first space: the word before it is the ordinal
            // and the rest is the weekday.
            splitIndex = relativePhrase.IndexOf(" ");
            if (splitIndex == -1)
            {
                if (throwExceptions)
                    throw new Exception("The relative phrase ('" + relativePhrase + "') has errors in it.  It should consist of two words: an ordinal and a weekday.  'First Sunday " + preposition.ToString() + baseDatePhrase + "' would be a correctly formatted formula.");
                return -1;
            }
            int ordinal = TranslateOrdinal(relativePhrase.Substring(0, splitIndex));
            if (ordinal == -1)
            {
                if (throwExceptions)
                    throw new Exception("'" + relativePhrase.Substring(0, splitIndex) + "' is not recognized as an ordinal.  'First' or 'Second' are recognized ordinals.");
                return -1;
            }
            int weekday = TranslateWeekday(relativePhrase.Substring(splitIndex + 1));
            if (weekday == -1)
            {
                if (throwExceptions)
                    throw new Exception("'" + relativePhrase.Substring(splitIndex + 1) + "' is not recognized as a day of the week.  'Monday' or 'Tuesday' are recognized days of the week.");
                return -1;
            }

            int result = -1;
            switch (preposition)
            {
                case Preposition.After:
                    // With a Sunday base taken as 7, the offset here stays in 1..7 for base
                    // weekdays 0 to 6. For example, a Sunday base with Monday as target gives 7 +
                    // 1 = 8, minus 7 is 1 day later, and Sunday as target gives 7.
                    if (baseWeekday == 0)
                        baseWeekday = 7;
                    result = baseWeekday + weekday;
                    if (result > 7)
                        result -= 7;

                    // Each ordinal beyond the first adds a week: "second sunday after" a Sunday
                    // base lands 7 + 7 = 14 days later.
                    result += baseIndex + (ordinal - 1) * 7;
                    break;
                case Preposition.Before:
                    // Starts from a value in -7..-1 when the weekday precedes the base, otherwise
                    // it is pushed back a week, so "before" is always 1 to 7 days earlier.
                    // Example: base Wednesday (4), weekday Sunday (0), gives -3; base Sunday (0),
                    // weekday Sunday, gives -7.
                    result = baseWeekday - 7 + weekday;
                    if (result >= 0)
                        result -= 7;

                    // Ordinals count backward here, subtracting a week for each step past the
                    // first.
                    result += baseIndex - (ordinal - 1) * 7;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Parses "month day" text such as "february 24". The first word is looked up in
        /// RENVATRA.Year.Months ignoring case, and its position plus one becomes the month.
        /// Everything after the first space must parse as an integer, and text with no space fails.
        /// </summary>
        private static bool TryParseDate(string baseDatePhrase, out int month, out int day)
        {
            month = -1;
            day = -1;

            if (String.IsNullOrEmpty(baseDatePhrase))
                return false;

            int splitIndex = baseDatePhrase.IndexOf(' ');
            if (splitIndex == -1)
                return false;

            string monthWord = baseDatePhrase.Substring(0, splitIndex).Trim();
            int monthIndex = RENVATRA.Year.Months.IndexOf(monthWord, System.StringComparison.InvariantCultureIgnoreCase);
            if (monthIndex == -1)
                return false;
            
            month = monthIndex + 1;

            string dayWord = baseDatePhrase.Substring(splitIndex + 1).Trim();
            if (Int32.TryParse(dayWord, out day) == false)
                return false;

            return true;
        }
        #endregion

        /// <summary>Creates a physical date from a formula.</summary>
        public static DateTime EvaluateFormulaForDate(string formula)
        {
            // Always evaluates against the current calendar year and throws on a bad formula
            // rather than returning -1.
            int dayIndex = EvaluateDayOfYearFormula(formula, Holiday.ThisYear, true);

            return ThisYear.FindDate(dayIndex);
        }

        public static string EvaluateFormulaForName(string formula, int dayOfYear, RENVATRA.Year year)
        {
            return EvaluateNameFormula(formula, dayOfYear, year, true);
        }
        /// <summary>
        /// Builds a Year for the date's calendar year and uses the date's day of year.
        /// </summary>
        public static string EvaluateFormulaForName(string formula, DateTime date)
        {
            return EvaluateNameFormula(formula, date.DayOfYear, new RENVATRA.Year(date.Year), true);
        }

        /// <summary>
        /// Returns null when the formula evaluates against the current year, otherwise the
        /// exception that evaluation threw, so callers can show its message without a try block.
        /// </summary>
        public static Exception AssertDateFormulaIsValid(string formula)
        {
            try
            {
                EvaluateDayOfYearFormula(formula, ThisYear, true);
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        /// <summary>
        /// Same pattern for name templates, checked against the given date.
        /// </summary>
        public static Exception AssertNameFormulaIsValid(string formula, DateTime date)
        {
            try
            {
                EvaluateNameFormula(formula, date.DayOfYear, new RENVATRA.Year(date.Year), true);
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        /// <summary>
        /// Checks a script line by line. Carriage returns are dropped so CRLF text splits like LF
        /// text, empty lines are skipped, and each other line must read subject = 'object' with the
        /// object wrapped in single quotes. The error for the first bad line is returned, not
        /// thrown.
        /// </summary>
        public static Exception AssertLectionaryIsValid(string script)
        {
            script = script.Replace("\r", "");
            string[] lines = script.Split('\n');
            foreach (string line in lines)
            {
                if (line.Length > 0)
                {
                    int index = line.IndexOf('=');
                    if (index == -1)
                        return new Exception("The phrase \"" + line + "\" cannot be evaluated.\nAll lines must contain an '='.");

                    string subject = line.Substring(0, index).Trim();
                    string objectText = line.Substring(index + 1).Trim();

                    if (subject.Length == 0)
                        return new Exception("You must specify a subject in the line \"" + line + "\"");
                    if (objectText.Length == 0)
                        return new Exception("You must specify an object in the line \"" + line + "\"");
                    if (objectText[0] != '\'' || objectText[objectText.Length - 1] != '\'')
                        return new Exception("The object in line \"" + line + "\" cannot be evaluated.\nAll objects must be contained in ' '.");
                }
            }
            return null;
        }

        /// <summary>
        /// Expands the first {...} group of a name template; text with no brace is returned
        /// unchanged, and only what lies inside the braces reaches the result. Example: {"The "
        /// ordinal weeks_since_easter + 1 " Sunday of Easter"} on a day 14 days after Easter gives
        /// 14 / 7 = 2, plus 1 is 3, and returns "The Third Sunday of Easter".
        /// </summary>
        internal static string EvaluateNameFormula(string parameter, int dayOfYear, RENVATRA.Year year, bool throwExceptions)
        {
            int parameterStart = parameter.IndexOf("{");
            if (parameterStart == -1)
                return parameter;

            if (year == null)
            {
                if (throwExceptions)
                    throw new ArgumentException("You must specify a year for which to evaluate this formula", "year");
                return parameter;
            }
            if (dayOfYear < 0)
            {
                if (throwExceptions)
                    throw new ArgumentException("You must specify a valid day of the year for which to evaluate this formula", "dayOfYear");
                return parameter;
            }

            StringBuilder sb = new StringBuilder();
            // parameterEnd here is the distance from the opening to the closing brace plus one, so
            // the Substring length parameterEnd - 2 takes exactly the text between the braces.
            int parameterEnd = parameter.IndexOf("}", parameterStart) - (parameterStart - 1);
            // Take the parameter portion, until the first }
            string arguments = parameter.Substring((parameterStart + 1), (parameterEnd - 2));
            // look for (or not) leading quoted text
            parameterStart = arguments.IndexOf("\"") + 1;
            if (parameterStart > 0)
            {
                // The quoted prefix is copied without its quotes, and parsing resumes after the
                // closing quote.
                parameterEnd = arguments.IndexOf("\"", parameterStart) - parameterStart;
                sb.Append(arguments.Substring(parameterStart, parameterEnd));
                arguments = arguments.Substring((parameterStart + parameterEnd + 1)).TrimStart();
            }
            // The template word and then the constant are each read up to the next space, so each
            // must be followed by one.
            parameterEnd = arguments.IndexOf(" ");
            string templateType = arguments.Substring(0, parameterEnd).ToLower();
            bool rankAsOrdinal;  // vs numeral
            switch (templateType)
            {
                case "ordinal":
                    rankAsOrdinal = true;
                    break;
                case "numeral":
                    rankAsOrdinal = false;
                    break;
                default:
                    if (throwExceptions)
                        throw new Exception("Error in Name '" + parameter + "'.\r\nCould not identify the format of the number to be calculated. (e.g \"ordinal\" or \"numeral\")");
                    else
                        return "Error";
            }

            int result = -1;

            arguments = arguments.Substring(parameterEnd).TrimStart();
            parameterEnd = arguments.IndexOf(" ");
            string constant = arguments.Substring(0, parameterEnd).ToLower();
            switch (constant)
            {
                case "weeks_since_easter":
                    int easterValue = year.Easter.DayOfYear;
                    // Integer division truncates toward zero: 20 days after Easter gives 2, and
                    // any day up to 6 days before Easter gives 0.
                    result = (dayOfYear - easterValue) / 7;
                    break;
                default:
                    if (throwExceptions)
                        throw new Exception("Error in Name '" + parameter + "'.\r\n'" + constant + "' is an unrecognized constant.");
                    else
                        return "Error";
            }

            arguments = arguments.Substring(parameterEnd).TrimStart();
            // An optional operator and integer operand follow, as in "+ 1"; only + and - are
            // accepted, and a non-integer operand is logged to AppLog before it is reported.
            if (arguments.Length > 0)
            {
                char op = arguments[0];
                arguments = arguments.Substring(1).TrimStart();
                parameterEnd = arguments.IndexOf(" ");
                string operandString;
                if (parameterEnd == -1)
                {
                    operandString = arguments;
                    arguments = "";
                }
                else
                {
                    operandString = arguments.Substring(0, parameterEnd);
                    arguments = arguments.Substring(parameterEnd).TrimStart();
                }

                int operand;
                try
                {
                    operand = Int32.Parse(operandString);
                }
                catch (Exception ex)
                {
                    RENVATRA.AppUtilities.AppLog.WriteLine("Holiday.EvaluateNameFormula: " + ex.Message);
                    if (throwExceptions)
                        throw new Exception("Error in Name '" + parameter + "'.\r\n'" + operandString + "' is not an integer.");
                    else
                        return "Error";
                }

                switch (op)
                {
                    case '+': result += operand; break;
                    case '-': result -= operand; break;
                    default:
                        if (throwExceptions)
                            throw new Exception("Error in Name '" + parameter + "'.\r\n'" + op + "' is an unrecognized operator.");
                        else
                            return "Error";
                }
            }

            // Zero is rejected as well as negatives, so the ordinal table is never indexed at its
            // empty first slot; values above 28 have no entry in Ordinals and are rejected too.
            if (result <= 0)
            {
                if (throwExceptions)
                    throw new Exception("Error in Name '" + parameter + "'.\r\nThe formula evaluated to a negative number.");
                else
                    return "Error";
            }
            if (rankAsOrdinal && result >= Holiday.Ordinals.Length)
            {
                if (throwExceptions)
                    throw new Exception("Error in Name '" + parameter + "'.\r\nThe formula evaluated to a number too large to write as an ordinal.");
                else
                    return "Error";
            }
            if (rankAsOrdinal)
                sb.Append(Holiday.Ordinals[result]);
            else
                sb.Append(result.ToString());


            // look for (or not) closing quoted text
            parameterStart = arguments.IndexOf("\"") + 1;
            if (parameterStart > 0)
            {
                parameterEnd = arguments.IndexOf("\"", parameterStart) - parameterStart;
                sb.Append(arguments.Substring(parameterStart, parameterEnd));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Text fields load as empty strings when unset, season and color are parsed from their
        /// names, and propers is built through ProperIndexer.PreLoad, which reads the series length
        /// from this.Lectionary.
        /// </summary>
        protected override object PreLoadField(string field, object value)
        {
            value = base.PreLoadField(field, value);

            switch (field)
            {
                case "dynamicName":
                case "fullName":
                case "alternateName":
                case "formula":
                    return (value is string) ? (string)value : "";

                case "season":
                    return Season.Parse((value is string) ? (string)value : "");
                case "color":
                    return LiturgicalColor.Parse((value is string) ? (string)value : "");
                case "propers":
                    return ProperIndexer.PreLoad(this, value as string, this.Lectionary.SeriesLength);
            }
            return value;
        }

        /// <summary>
        /// Reverses PreLoadField: a Season is saved by its name, a color by ToString with null
        /// stored as empty, and the proper indexer through ProperIndexer.PreSave.
        /// </summary>
        protected override object PreSaveField(string field, object value)
        {
            value = base.PreSaveField(field, value);
            switch (field)
            {
                case "season":
                    if (value is Season)
                        return ((Season)value).name;
                    return "";
                case "color":
                    if (value == null)
                        return "";
                    return value.ToString();
                case "propers":
                    return ProperIndexer.PreSave(value as ProperIndexer);
            }
            return value;
        }

        /// <summary>
        /// A change to the propers marks the record for reindexing, since the scripture and word
        /// indexes are filled from them.
        /// </summary>
        protected override bool FieldChangeRequiresReindex(string fieldName)
        {
            switch (fieldName)
            {
                case "propers": return true;
            }
            return base.FieldChangeRequiresReindex(fieldName);
        }

        /// <summary>
        /// New records start with no liturgical color and an empty formula.
        /// </summary>
        protected override void OnInstantiate()
        {
            base.OnInstantiate();
            this.color = LiturgicalColor.None;
            this.formula = "";
        }

        /// <summary>
        /// Category is computed from type, so a type change is also reported as a category change.
        /// </summary>
        protected override void OnAfterFieldChanged(RecordFieldChangedEventArgs e)
        {
            switch (e.Field)
            {
                case "type": this.OnCategoryChanged(EventArgs.Empty); break;
            }
            base.OnAfterFieldChanged(e);
        }

        #region Modern Functionality
        /// <summary>
        /// Occasions get an instance with a null year whatever year is passed; any other type
        /// throws when year is null.
        /// </summary>
        public HolidayInstance GetInstance(RENVATRA.Year year)
        {
            if (this.type == HolidayType.Occasion)
                return new HolidayInstance(this, null);

            if (year == null)
                throw new ArgumentNullException("year", "The value 'year' can only be null for holidays that are occasions.");

            return new HolidayInstance(this, year);
        }

        /// <summary>
        /// With constantPropers set, the year is replaced by 0 so one set of suggestions serves
        /// every year.
        /// </summary>
        public List<Suggestion> GetSuggestions(int year, SuggestionType type)
        {
            if (this.constantPropers)
                year = 0;
            return this.Lectionary.Suggestions.GetSuggestions(this, year, type);
        }

        public List<Suggestion> GetSuggestions(int year)
        {
            if (this.constantPropers)
                year = 0;
            return this.Lectionary.Suggestions.GetSuggestions(this, year);
        }
        #endregion

        
        /// <summary>
        /// Package lookup is delegated to the proper indexer.
        /// </summary>
        public override bool TryFindingPackage(Guid id, out bool isTemplatePackage, ref Packages.IPackage package)
        {
            return PropersForYear.TryFindingPackage(id, out isTemplatePackage, ref package);
        }

        public override void PopulateScriptureIndex(ScriptureIndex index)
        {
            this.PropersForYear.PopulateScriptureIndex(index);
        }

        /// <summary>
        /// Besides the text of the propers, the holiday name is indexed with its hit field set to
        /// "Holiday", which GetTextIndicated matches in order to return the name.
        /// </summary>
        public override void PopulateWordIndex(WordIndex index)
        {
            PropersForYear.PopulateWordIndex(index);
            index.AddText(this.Name, new ObjectReference(this), hit => { hit.Field = "Holiday"; });
        }

        public override IList<string> GetTextIndicated(iHitContext context, IList<iHit> hits)
        {
            IList<string> texts = base.GetTextIndicated(context, hits);
            if (context.Field.Equals("Holiday"))
                texts.Add(this.Name);
            return texts;
        }
    }
}
