/*
 * Describes a season of the church year as a name and its LiturgicalColor. The static properties
 * and GetSeasons build new instances on each access, so seasons are compared by value: Equals and
 * == match both name and colour. Parse and TryParse map exact season names back to instances and
 * fall back to None.
 */
using System;
using RENVATRA;
using RENVATRA.IO;
using RENVATRA.Data;
using RENVATRA.Controls;

namespace LANROTOR.Data
{
    public sealed class Season
    {
        /// <summary>
        /// Public and writable. Since each static property returns a new instance, changing one
        /// season does not affect the others, but it does change how that season compares.
        /// </summary>
        public string name;
        public LiturgicalColor color;

        #region Constructor(s)

        private Season(string name, LiturgicalColor color)
        {
            this.name = name;
            this.color = color;
        }

        #endregion

        #region Value Semantics

        public override string ToString()
        {
            return this.name;
        }

        /// <summary>
        /// Equal when the names match and the colours are the same LiturgicalColor instance, which
        /// compares by reference. Null or any non-Season object gives false through base.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Season)
            {
                Season season = (Season)obj;

                return this.name == season.name && this.color.Equals(season.color);
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Casting to object avoids calling this operator again; two nulls are equal, while a null
        /// and a season are not.
        /// </summary>
        public static bool operator ==(Season a, Season b)
        {
            if (((object)a) == null || ((object)b) == null)
            {
                return (((object)a) == null && ((object)b) == null);
            }
            else
            {
                return a.Equals(b);
            }
        }

        public static bool operator !=(Season a, Season b)
        {
            return !(a == b);
        }

        #endregion

        #region Static Members

        public static Season None
        {
            get { return new Season("None", LiturgicalColor.None); }
        }

        public static Season Advent
        {
            get { return new Season("Advent", LiturgicalColor.Blue); }
        }

        public static Season Christmas
        {
            get { return new Season("Christmas", LiturgicalColor.White_Christmas); }
        }

        public static Season Epiphany
        {
            get { return new Season("Epiphany", LiturgicalColor.Green); }
        }

        public static Season Lent
        {
            get { return new Season("Lent", LiturgicalColor.Purple); }
        }

        public static Season Easter
        {
            get { return new Season("Easter", LiturgicalColor.White_Christmas); }
        }

        public static Season Pentecost
        {
            get { return new Season("Pentecost", LiturgicalColor.Green); }
        }

        /// <summary>
        /// Returns new instances in church-year order from Advent to Pentecost, with None first
        /// when asked for.
        /// </summary>
        public static Season[] GetSeasons(bool includeNone)
        {
            if (includeNone)
            {
                return new Season[] { None, Advent, Christmas, Epiphany, Lent, Easter, Pentecost };
            }

            return new Season[] { Advent, Christmas, Epiphany, Lent, Easter, Pentecost };
        }

        public static Season Parse(string name)
        {
            Season season;

            TryParse(name, out season);

            return season;
        }

        /// <summary>
        /// Matches exact, case-sensitive names, so "advent", "None" or null give Season.None and
        /// false; Parse ignores that result and returns None for them.
        /// </summary>
        public static bool TryParse(string name, out Season season)
        {
            switch (name)
            {
                case "Advent":
                    season = Season.Advent;
                    break;

                case "Christmas":
                    season = Season.Christmas;
                    break;

                case "Epiphany":
                    season = Season.Epiphany;
                    break;

                case "Lent":
                    season = Season.Lent;
                    break;

                case "Easter":
                    season = Season.Easter;
                    break;

                case "Pentecost":
                    season = Season.Pentecost;
                    break;

                default:
                    season = Season.None;
                    return false;
            }

            return true;
        }

        #endregion
    }
}
