/*
 * Describes the kinds of element a liturgy can contain, each a small value pairing a display name,
 * a content source and an integer key. The static class builds one shared instance per kind, and
 * the struct's Is properties either compare against those instances or test the content source.
 * Conversions to and from int let a kind be stored as its key and read back through a switch over
 * the key constants, so the constants, the instances and that switch must be kept in step when a
 * kind is added.
 */
using System;
using System.Xml.Serialization;

namespace LANROTOR.Data
{
    /// <summary>
    /// Equality is the default value-type comparison over name, content source and key, which every
    /// Is property relies on; a default(LiturgyElementType) has key 0 but a null name, so it is not
    /// equal to Default.
    /// </summary>
    public struct LiturgyElementType
    {
        private string name;
        private ContentSource contentSource;
        private int key;

        internal LiturgyElementType(string name, ContentSource contentSource, int key)
        {
            this.name = name;
            this.contentSource = contentSource;
            this.key = key;
        }

        public int Key
        {
            get { return key; }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public ContentSource ContentSource
        {
            get { return contentSource; }
        }

        /// <summary>
        /// True for every source except None and NotRendered: Hymn and Collect expect content,
        /// while Heading, Rubric, Caption, Rite and Common Element do not.
        /// </summary>
        public bool ExpectsContent
        {
            get
            {
                return (this.ContentSource != ContentSource.None &&
                    this.ContentSource != ContentSource.NotRendered);
            }
        }

        /// <summary>
        /// These compare the whole value against the shared instance, so a value with the same key
        /// but a different name would not match.
        /// </summary>
        public bool IsCollect
        {
            get { return this.Equals(LiturgyElementTypes.Collect); }
        }

        public bool IsDefault
        {
            get { return this.Equals(LiturgyElementTypes.Default); }
        }

        public bool IsHymn
        {
            get { return this.Equals(LiturgyElementTypes.Hymn); }
        }

        /// <summary>
        /// Only Option Group and Group are built with NotRendered.
        /// </summary>
        public bool IsInvisible
        {
            get { return this.ContentSource == ContentSource.NotRendered; }
        }

        /// <summary>
        /// Static or lectionary-supplied sources count, which among the built-in kinds are Default,
        /// Shared Role, Proper and Reading.
        /// </summary>
        public bool IsLiturgy
        {
            get { return (this.ContentSource == ContentSource.Static ||
                this.ContentSource == ContentSource.LectionarySupplied); }
        }

        public bool IsProper
        {
            get { return this.Equals(LiturgyElementTypes.Proper); }
        }

        public bool IsReading
        {
            get { return this.Equals(LiturgyElementTypes.Reading); }
        }


        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Only the key survives in the int form; name and content source are recovered through the
        /// reverse conversion below.
        /// </summary>
        public static implicit operator int(LiturgyElementType type)
        {
            return type.Key;
        }

        /// <summary>
        /// Unknown keys fall back to Default, so for example 8, 11 and 12, which no constant uses,
        /// all become Default and convert back to 0.
        /// </summary>
        public static implicit operator LiturgyElementType(int key)
        {
            switch (key)
            {
                case LiturgyElementTypes.headingKey:
                    return LiturgyElementTypes.Heading;
                case LiturgyElementTypes.rubricKey:
                    return LiturgyElementTypes.Rubric;
                case LiturgyElementTypes.captionKey:
                    return LiturgyElementTypes.Caption;
                case LiturgyElementTypes.defaultKey:
                    return LiturgyElementTypes.Default;
                case LiturgyElementTypes.commonElementKey:
                    return LiturgyElementTypes.CommonElement;
                case LiturgyElementTypes.properKey:
                    return LiturgyElementTypes.Proper;
                case LiturgyElementTypes.readingKey:
                    return LiturgyElementTypes.Reading;
                case LiturgyElementTypes.hymnKey:
                    return LiturgyElementTypes.Hymn;
                case LiturgyElementTypes.collectKey:
                    return LiturgyElementTypes.Collect;
                case LiturgyElementTypes.riteKey:
                    return LiturgyElementTypes.Rite;
                case LiturgyElementTypes.groupKey:
                    return LiturgyElementTypes.Group;
                case LiturgyElementTypes.optionGroupKey:
                    return LiturgyElementTypes.OptionGroup;
                case LiturgyElementTypes.sharedRoleKey:
                    return LiturgyElementTypes.SharedRole;
                default:
                    return LiturgyElementTypes.Default;
            }
        }
    }

    public static class LiturgyElementTypes
    {
        /// <summary>
        /// The keys must be compile-time constants to serve as switch cases; they are neither
        /// contiguous nor in declaration order, so nothing may assume they index an array.
        /// </summary>
        public const int headingKey = 1;
        public const int rubricKey = 2;
        public const int captionKey = 3;
        public const int defaultKey = 0;
        public const int commonElementKey = 4;
        public const int properKey = 5;
        public const int readingKey = 13;
        public const int hymnKey = 6;
        public const int collectKey = 7;
        public const int riteKey = 9;
        public const int optionGroupKey = 10;
        public const int sharedRoleKey = 14;
        public const int groupKey = 15;

        /// <summary>
        /// Static readonly fields initialize in textual order and read only the constants above, so
        /// each instance exists before any public getter returns it.
        /// </summary>
        private static readonly LiturgyElementType _heading =
            new LiturgyElementType("Heading", ContentSource.None, 
                                     headingKey);
        private static readonly LiturgyElementType _rubric = 
            new LiturgyElementType("Rubric", ContentSource.None, rubricKey);
        private static readonly LiturgyElementType _caption =
            new LiturgyElementType("Caption", ContentSource.None, 
                captionKey);
        private static readonly LiturgyElementType _default =
            new LiturgyElementType("Default", ContentSource.Static, 
                defaultKey);
        private static readonly LiturgyElementType _commonElement =
            new LiturgyElementType("Common Element", ContentSource.None,
                commonElementKey);
        private static readonly LiturgyElementType _proper =
            new LiturgyElementType("Proper", 
                ContentSource.LectionarySupplied, properKey);
        private static readonly LiturgyElementType _reading =
            new LiturgyElementType("Reading", 
                ContentSource.LectionarySupplied, readingKey);
        private static readonly LiturgyElementType _hymn =
            new LiturgyElementType("Hymn", 
                ContentSource.Hymn, hymnKey);
        private static readonly LiturgyElementType _collect =
            new LiturgyElementType("Collect", 
                ContentSource.Collect, collectKey);
        private static readonly LiturgyElementType _rite =
            new LiturgyElementType("Rite", 
                ContentSource.None, riteKey);
        private static readonly LiturgyElementType _optionGroup =
            new LiturgyElementType("Option Group", 
                ContentSource.NotRendered, optionGroupKey);
        private static readonly LiturgyElementType _sharedRole =
            new LiturgyElementType("Shared Role", ContentSource.Static,
                sharedRoleKey);
        private static readonly LiturgyElementType _group =
            new LiturgyElementType("Group", ContentSource.NotRendered, groupKey);

        public static LiturgyElementType Heading { get { return _heading; } }
        public static LiturgyElementType Rite { get { return _rite; } }
        public static LiturgyElementType Rubric { get { return _rubric; } }
        public static LiturgyElementType Caption { get { return _caption; } }
        public static LiturgyElementType Default { get { return _default; } }
        public static LiturgyElementType CommonElement { get { return _commonElement; } }
        public static LiturgyElementType Proper { get { return _proper; } }
        public static LiturgyElementType Reading { get { return _reading; } }
        public static LiturgyElementType Hymn { get { return _hymn; } }
        public static LiturgyElementType Collect { get { return _collect; } }
        public static LiturgyElementType SharedRole { get { return _sharedRole; } }
        public static LiturgyElementType Group { get { return _group; } }
        public static LiturgyElementType OptionGroup { get { return _optionGroup; } }

        /// <summary>
        /// Builds a new array of all thirteen kinds on each call, so callers may change it freely;
        /// the order differs from key order, with Rite after Collect and Group last.
        /// </summary>
        public static LiturgyElementType[] GetFormats()
        {
            return new LiturgyElementType[] { Heading, Rubric, Caption, 
                Default, CommonElement, Proper, Reading, Hymn, Collect,
                Rite, SharedRole, OptionGroup, Group };
        }

    }
}
