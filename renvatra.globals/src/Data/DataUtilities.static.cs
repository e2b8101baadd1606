/*
 * Static helpers for the data layer: value and array equality, index-word extraction, paired
 * PreSave/PreLoad text and byte encodings, SQL Server connection strings and server discovery,
 * T-SQL text for database and row commands, table schema reading, comparison and conforming,
 * base-36 time stamps and hex conversion. The class holds only constant fields, so every method
 * works from its arguments alone. Each PreSave method writes the exact format its PreLoad partner
 * parses. The row builders pass values through FormatSQLValue, and the named-table forms pass
 * table names through EscapeIdentifier. ConformTableToSchema orders its changes around the primary
 * key: it drops the key when it differs, changes columns, then restores the key from the schema.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.IO;
using RENVATRA.Dialogs;
using System.Threading;
using System.Runtime.InteropServices;
using RENVATRA.Controls;

namespace RENVATRA.Data
{
    public static class DataUtilities
    {
        /// <summary>
        /// Alphabet for PreSaveState62 only: ten digits starting at '1', then lower case, then
        /// upper case. The digit value is a character's position, so remainder 0 is written '1' and
        /// remainder 10 is written 'a'.
        /// </summary>
        private const string basecharacters62 = "1234567890abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
        /// <summary>
        /// Base-36 alphabet shared by PreSaveState, PreLoadState and TryParsingState, and its
        /// length must equal basenumber. Digit value 0 is '1' and value 9 is '0', so a character's
        /// position in this string, not its face value, is the digit.
        /// </summary>
        private const string basecharacters = "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        /// <summary>
        /// Radix of the base-36 state strings; it has to change together with basecharacters or
        /// stored states decode differently.
        /// </summary>
        private const long basenumber = 36L;

        #region AreValuesEqual

        /// <summary>
        /// AreValuesEqual with the default flags.
        /// </summary>
        public static bool AreValuesEqual(object value1, object value2)
        {
            return AreValuesEqual(value1, value2, EqualityFlags.Default);
        }

        /// <summary>
        /// Compares in steps. Identical references, including two nulls, are equal, and a single
        /// null is unequal. Arrays are dispatched on value1's runtime type. Other values use
        /// IComparable2.IsEqualTo when the flag is set and value1 implements it, and Object.Equals
        /// otherwise. value2 is only ever cast with 'as', so a value2 of a different array type
        /// arrives as null and the array overload returns false.
        /// </summary>
        public static bool AreValuesEqual
            (
             object value1,
             object value2,
             EqualityFlags flags
            )
        {
            if (Object.ReferenceEquals(value1, value2))
                return true;

            if (value1 == null || value2 == null)
                return false;

            Type type = value1.GetType();
            if (type.IsArray)
            {
                // Matched by type name, so only a one-dimensional byte array takes this path; for
                // byte[] against int[], value2 as byte[] is null, hence false.
                if (type.Name.Equals("Byte[]"))
                    return AreArraysEqual(value1 as byte[], value2 as byte[]);

                else if ((flags & EqualityFlags.UseIComparable2) == EqualityFlags.UseIComparable2)
                {
                    // If value1 is not an IComparable2[], the cast yields null and the object[]
                    // and Array checks below still run.
                    IComparable2[] array;
                    array = value1 as IComparable2[];
                    if (array != null)
                        return AreArraysEqual(array, value2 as IComparable2[]);
                }

                // Array covariance lets reference-type arrays such as string[] pass this cast,
                // while value-type arrays such as int[] fail it and fall to the System.Array
                // overload, which boxes each element.
                object[] array2;
                array2 = value1 as object[];
                if (array2 != null)
                    return AreArraysEqual(array2, value2 as object[]);

                return AreArraysEqual(value1 as System.Array, value2 as System.Array);
            }

            // Only value1's IsEqualTo is consulted, so when the two types differ the result can
            // depend on argument order.
            if ((flags & EqualityFlags.UseIComparable2) == EqualityFlags.UseIComparable2)
            {
                IComparable2 valueAsIComparable2;
                valueAsIComparable2 = value1 as IComparable2;
                if (valueAsIComparable2 != null)
                    return valueAsIComparable2.IsEqualTo(value2);
            }

            // Object.Equals dispatches to value1's Equals override, so a boxed int 1 and a boxed
            // long 1 compare unequal.
            return Object.Equals(value1, value2);
        }

        /// <summary>
        /// Unlike AreValuesEqual, two null arrays passed here directly return false. Lengths must
        /// match, and each pair must be the same reference or pass a.IsEqualTo(b).
        /// </summary>
        public static bool AreArraysEqual(IComparable2[] value1, IComparable2[] value2)
        {
            if (value1 == null || value2 == null)
                return false;

            if (value1.Length != value2.Length)
                return false;

            IComparable2 a, b;

            for (int i = 0; i < value1.Length; i++)
            {
                a = value1[i];
                b = value2[i];

                // The same reference (or both null) is equal; otherwise IsEqualTo decides, and a
                // null on one side only is unequal.
                if ((object)a == (object)b)
                    continue;

                if (a == null || !a.IsEqualTo(b))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Element-wise Object.Equals, so nested arrays inside the elements are compared by
        /// reference, not by content.
        /// </summary>
        public static bool AreArraysEqual(object[] value1, object[] value2)
        {
            if (value1 == null || value2 == null)
                return false;

            if (value1.Length != value2.Length)
                return false;

            for (int i = 0; i < value1.Length; i++)
                if (!Object.Equals(value1[i], value2[i]))
                    return false;

            return true;
        }

        /// <summary>
        /// Byte-by-byte comparison; two nulls return false, two empty arrays return true.
        /// </summary>
        public static bool AreArraysEqual(byte[] value1, byte[] value2)
        {
            if (value1 == null || value2 == null)
                return false;

            if (value1.Length != value2.Length)
                return false;

            for (int i = 0; i < value1.Length; i++)
                if (value1[i] != value2[i])
                    return false;

            return true;
        }

        /// <summary>
        /// Works through GetValue(int), which indexes only one-dimensional arrays, and compares
        /// each boxed element with Object.Equals.
        /// </summary>
        public static bool AreArraysEqual(Array value1, Array value2)
        {
            if (value1 == null || value2 == null)
                return false;

            if (value1.Length != value2.Length)
                return false;

            for (int i = 0; i < value1.Length; i++)
                if (!Object.Equals(value1.GetValue(i), value2.GetValue(i)))
                    return false;

            return true;
        }

        #endregion AreValuesEqual

        #region GetIndexableText

        /// <summary>
        /// Null becomes the empty string so GetIndexWords can walk the result without a null check;
        /// other text goes through the ProcessString extension with the flags shown.
        /// </summary>
        public static string GetIndexableText(string text)
        {
            if (text == null)
                return "";

            return text.ProcessString(true, false, true);
        }

        /// <summary>
        /// Splits the processed text into distinct words in first-seen order. A word keeps letters,
        /// digits, and any apostrophe that is directly followed by a letter, and each candidate
        /// must also pass IsIndexableWord.
        /// </summary>
        public static List<string> GetIndexWords(string text)
        {
            List<string> words = new List<string>();
            text = GetIndexableText(text);

            StringBuilder digit = new StringBuilder();
            char current;

            // Runs one position past the end; the '\x00' sentinel is neither a letter nor a digit,
            // so it flushes the final word.
            for (int i = 0; i <= text.Length; i++)
            {
                current = i == text.Length ? '\x00' : text[i];
                // Example: in "don't stop", "don't" stays whole because its apostrophe precedes
                // 't', while the trailing apostrophe of "dogs'" ends the word and is dropped.
                if (Char.IsLetterOrDigit(current) || current.Equals('\'') && i + 1 < text.Length && Char.IsLetter(text[i + 1]))
                {
                    digit.Append(current);
                    continue;
                }

                string word = digit.ToString();
                // A fresh builder is made for each word; the empty word produced by consecutive
                // separators is still offered to IsIndexableWord.
                digit = new StringBuilder();
                // Duplicates are removed with a linear Contains, so each word keeps the position
                // of its first occurrence.
                if (word.IsIndexableWord() && !words.Contains(word))
                    words.Add(word);
            }

            return words;
        }

        #endregion GetIndexableText

        #region Conversions

        /// <summary>
        /// ToBinary packs the UTC ticks together with the Kind, so ReadTimestamp restores a
        /// DateTime whose Kind is Utc.
        /// </summary>
        public static long GetTimestamp()
        {
            return DateTime.UtcNow.ToBinary();
        }

        public static DateTime ReadTimestamp(long timestamp)
        {
            return DateTime.FromBinary(timestamp);
        }

        /// <summary>
        /// Matches the exact, case-sensitive member name only, so numeric strings and
        /// comma-separated flag lists return false. A null or empty value returns false before T is
        /// checked, so only non-empty input can throw for a non-enum T. result is left untouched
        /// when nothing matches.
        /// </summary>
        public static bool TryParseEnum<T>(string value, ref T result)
        {
            if (value == null || value.Length == 0) return false;

            Type enumType = typeof(T);
            if (!enumType.IsEnum)
                throw new ArgumentException("Value of 'enumType' is not an enumeration.");

            string name;
            Array values = Enum.GetValues(enumType);
            // Enum.GetValues returns an Array of boxed values, and the foreach casts each one to
            // T.
            foreach (T t in values)
            {
                name = Enum.GetName(enumType, t);
                if (name.Equals(value))
                {
                    result = t;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns defaultValue whenever TryParseEnum finds no matching name, including for null or
        /// empty input.
        /// </summary>
        public static T ParseEnum<T>(string value, T defaultValue)
        {
            T result = defaultValue;
            TryParseEnum<T>(value, ref result);
            return result;
        }

        /// <summary>
        /// Only FormatException becomes false; any other exception from the Guid constructor, such
        /// as the one for a null string, propagates to the caller.
        /// </summary>
        public static bool TryParseGuid(string value, ref Guid guid)
        {
            try
            {
                guid = new Guid(value);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// This pre-load function returns an empty array if data is null or is not a byte array.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] PreLoadBinary(object data)
        {
            byte[] bytes = data as byte[];
            if (bytes != null) return bytes;
            return new byte[] { };
        }

        /// <summary>
        /// Identity pass-through paired with PreLoadBinary: null is saved as null but loads back as
        /// an empty array.
        /// </summary>
        public static object PreSaveBinary(byte[] binary)
        {
            return binary;
        }

        /// <summary>
        /// Decodes UTF-8; null, zero bytes and a lone 0x00 byte all read as "". PreSaveString
        /// writes no bytes for null or "", so it never produces the one-byte form itself.
        /// </summary>
        public static string PreLoadString(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0) return "";

            if (bytes.Length == 1 && bytes[0] == 0x00)
                return "";
            return UTF8Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Null is saved as zero bytes, which PreLoadString reads back as "", so null and "" cannot
        /// be told apart after a round trip.
        /// </summary>
        public static byte[] PreSaveString(string value)
        {
            if (value == null) return new byte[] { };
            return UTF8Encoding.UTF8.GetBytes(value);
        }

        /// <summary>
        /// Parses "A,R,G,B" as written by PreSaveColor, or "R,G,B". For example, "255,10,20,30"
        /// gives A=255, R=10, G=20, B=30, while "10,20,30" leaves A at 0 from new Color(), which is
        /// fully transparent. Any other part count returns all zeros. value must not be null, since
        /// Split is called on it directly.
        /// </summary>
        public static System.Windows.Media.Color PreLoadColor(string value)
        {
            Color color = new Color();

            string[] values = value.Split(',');
            byte[] bytes = new byte[values.Length];

            byte parsed;
            for (int i = 0; i < values.Length; i++)
            {
                // Byte.TryParse uses the current culture; a part that is out of the 0 to 255 range
                // or not numeric becomes 0 instead of failing the whole colour.
                if (Byte.TryParse(values[i], out parsed))
                    bytes[i] = parsed;
                else
                    bytes[i] = 0x00;
            }

            if (bytes.Length == 3)
            {
                color.R = bytes[0];
                color.G = bytes[1];
                color.B = bytes[2];
            }
            else if (bytes.Length == 4)
            {
                color.A = bytes[0];
                color.R = bytes[1];
                color.G = bytes[2];
                color.B = bytes[3];
            }

            return color;
        }

        public static string PreSaveColor(Color color)
        {
            // Always writes four parts with alpha first, so PreLoadColor reads the result through
            // its four-part branch.
            return string.Concat(color.A, ",", color.R, ",", color.G, ",", color.B);
        }

        /// <summary>
        /// Parts are read with the invariant culture, so "1.5" means one and a half in any locale.
        /// A part that fails to parse becomes 0.0 but still counts toward the part count.
        /// </summary>
        public static Thickness PreLoadThickness(string value)
        {
            string[] values = value.Split(',');
            double[] doubles = new double[values.Length];

            double parsed;
            for (int i = 0; i < values.Length; i++)
            {
                if (Double.TryParse(values[i], NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
                    doubles[i] = parsed;
                else
                    doubles[i] = 0.0;
            }

            // One value sets all four sides; four set left,top,right,bottom; any other count
            // yields zero.
            if (doubles.Length == 1)
                return new Thickness(doubles[0]);
            else if (doubles.Length == 4)
                return new Thickness(doubles[0], doubles[1], doubles[2], doubles[3]);
            return new Thickness(0);
        }

        public static string PreSaveThickness(Thickness thickness)
        {
            // Writes four invariant-culture parts in the left, top, right, bottom order that
            // PreLoadThickness expects; the single-value form is never written.
            return string.Concat(thickness.Left.ToString(CultureInfo.InvariantCulture), ",", thickness.Top.ToString(CultureInfo.InvariantCulture), ",", thickness.Right.ToString(CultureInfo.InvariantCulture), ",", thickness.Bottom.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Expects "width,height"; for example, "120,40.5" gives 120 by 40.5, while one or three
        /// parts return an empty Size of 0 by 0.
        /// </summary>
        public static Size PreLoadSize(string value)
        {
            string[] values = value.Split(',');
            double[] doubles = new double[values.Length];

            double parsed;
            for (int i = 0; i < values.Length; i++)
            {
                if (Double.TryParse(values[i], NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
                    doubles[i] = parsed;
                else
                    doubles[i] = 0.0;
            }

            if (doubles.Length == 2)
                return new Size(doubles[0], doubles[1]);

            return new Size();
        }

        /// <summary>
        /// The invariant culture keeps the decimal separator a period, so the comma remains the
        /// only separator between the two numbers.
        /// </summary>
        public static string PreSaveSize(Size size)
        {
            return string.Concat(size.Width.ToString(CultureInfo.InvariantCulture), ",", size.Height.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Same "x,y" format as PreLoadSize; any count other than two parts yields the origin
        /// (0,0).
        /// </summary>
        public static Point PreLoadPoint(string value)
        {
            string[] values = value.Split(',');
            double[] doubles = new double[values.Length];

            double parsed;
            for (int i = 0; i < values.Length; i++)
            {
                if (Double.TryParse(values[i], NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
                    doubles[i] = parsed;
                else
                    doubles[i] = 0.0;
            }

            if (doubles.Length == 2)
                return new Point(doubles[0], doubles[1]);

            return new Point();
        }

        public static string PreSavePoint(Point point)
        {
            return string.Concat(point.X.ToString(CultureInfo.InvariantCulture), ",", point.Y.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Splits on '|'. Null or "" gives an empty array, and "a||b" gives three elements with an
        /// empty one in the middle.
        /// </summary>
        public static string[] PreLoadStringsForAttribute(string value)
        {
            if (value == null || value.Length == 0) return new string[] { };
            return value.Split('|');
        }

        /// <summary>
        /// Joins with '|' and does no escaping. An element that contains '|' therefore loads back
        /// through PreLoadStringsForAttribute as several elements, and a null element is written as
        /// nothing and loads back as "".
        /// </summary>
        public static string PreSaveStringsForAttribute(string[] value)
        {
            if (value == null || value.Length == 0) return "";
            int index = 0;
            int length = value.Length;

            StringBuilder results = new StringBuilder();
            // Each element is appended before the end test, so separators land only between
            // elements: {"a","b"} becomes "a|b".
            while (true)
            {
                results.Append(value[index]);
                index++;
                if (index >= length) break;

                results.Append("|");
            }

            return results.ToString();
        }

        #endregion Conversions

        #region GetConnectionString

        /// <summary>
        /// These overloads default to Windows authentication and a 15-second connection timeout.
        /// They pass null for the database, so no Database key is written.
        /// </summary>
        public static SqlConnection GetConnectionToSqlServer(string server)
        {
            return GetConnectionToSqlServer(server, Authentication.Windows, null, null, null, 15);
        }

        public static SqlConnection GetConnectionToSqlServer(string server, string initialDatabase)
        {
            return GetConnectionToSqlServer(server, Authentication.Windows, null, null, initialDatabase, 15);
        }

        public static SqlConnection GetConnectionToSqlServer(string server, string initialDatabase, int timeout)
        {
            return GetConnectionToSqlServer(server, Authentication.Windows, null, null, initialDatabase, timeout);
        }

        public static SqlConnection GetConnectionToSqlServer(string server, Authentication authentication, string username, string password)
        {
            return GetConnectionToSqlServer(server, authentication, username, password, null, 15);
        }

        public static SqlConnection GetConnectionToSqlServer(string server, Authentication authentication, string username, string password, string initialDatabase, int timeout)
        {
            return new SqlConnection(GetConnectionString(server, authentication, username, password, initialDatabase, timeout));
        }

        /// <summary>
        /// Builds the string by plain concatenation, with each value inserted verbatim. Example:
        /// server "srv", database "db", timeout 15 and Windows authentication give
        /// "Server=srv;Database=db;Connection
        /// Timeout=15;MultipleActiveResultSets=True;Trusted_Connection=True;".
        /// </summary>
        public static string GetConnectionString(string server, Authentication authentication, string username, string password, string initialDatabase, int timeout)
        {
            if (server == null)
                server = "";

            StringBuilder sb = new StringBuilder();

            sb.Append("Server=");
            sb.Append(server);

            if (initialDatabase != null)
            {
                sb.Append(";Database=");
                sb.Append(initialDatabase);
            }

            sb.Append(";Connection Timeout=");
            sb.Append(timeout);

            sb.Append(";MultipleActiveResultSets=True");

            // Any value other than Windows takes the credentials branch, and Uid or Pwd is left
            // out entirely when its argument is null.
            switch (authentication)
            {
                case Authentication.Windows:
                    sb.Append(";Trusted_Connection=True");
                    break;
                default:
                    if (username != null)
                    {
                        sb.Append(";Uid=");
                        sb.Append(username);
                    }
                    if (password != null)
                    {
                        sb.Append(";Pwd=");
                        sb.Append(password);
                    }
                    break;
            }

            sb.Append(";");

            return sb.ToString();
        }

        /// <summary>
        /// Here initialDatabase is a database file path for AttachDbFilename, not a database name.
        /// This form always uses Windows authentication and sets no timeout, so the provider's
        /// default timeout applies.
        /// </summary>
        public static SqlConnection GetUserInstanceConnectionToSqlServer(string server, string initialDatabase)
        {
            if (server == null)
                server = "";

            StringBuilder sb = new StringBuilder();

            sb.Append("Server=");
            sb.Append(server);

            sb.Append(";User Instance=true;AttachDbFilename=");
            sb.Append(initialDatabase);

            sb.Append(";Trusted_Connection=True");

            sb.Append(";MultipleActiveResultSets=True");

            sb.Append(";");

            return new SqlConnection(sb.ToString());
        }

        #endregion GetConnectionString

        #region DataSourceEnumerator

        /// <summary>
        /// SqlDataSourceEnumerator lists the SQL Server instances that are visible on the local
        /// network, so the result can differ from one call to the next.
        /// </summary>
        public static List<SqlServer> GetSqlServers()
        {
            List<SqlServer> servers = new List<SqlServer>();

            DataTable table;
            SqlDataSourceEnumerator enumerator = SqlDataSourceEnumerator.Instance;
            table = enumerator.GetDataSources();

            // put the local server at the top of the list
            SqlServer server;
            DataRow row;
            string localhost = System.Environment.MachineName;
            var rows = table.Rows;
            for (int i = 0; i < rows.Count; i++)
            {
                row = rows[i];
                server = new SqlServer();
                server.ServerName = row["ServerName"] as string;
                server.InstanceName = row["InstanceName"] as string;
                server.Version = row["Version"] as string;
                // Servers named like this machine go to index 0. With several local instances,
                // each later one is inserted ahead of the earlier ones, so they end up in reverse
                // order at the top. The name comparison is case-sensitive.
                if (server.ServerName.Equals(localhost))
                    servers.Insert(0, server);
                else
                    servers.Add(server);
            }

            return servers;
        }

        #endregion DataSourceEnumerator

        #region Escaping

        /// <summary>
        /// Doubles each single quote for use inside a '...' literal, so O'Neil becomes O''Neil.
        /// Null stays null, which Append and String.Format render as nothing.
        /// </summary>
        static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Doubles each ']' for use inside a [...] identifier, so a]b becomes a]]b and the bracket
        /// cannot end the name early.
        /// </summary>
        internal static string EscapeIdentifier(string name)
        {
            return name == null ? null : name.Replace("]", "]]");
        }

        #endregion Escaping

        #region CREATE STATEMENTS

        /// <summary>
        /// Attaches an existing data file and log file under the given database name. Each argument
        /// goes through EscapeLiteral before being wrapped in N'...'.
        /// </summary>
        public static string GetAttachDatabaseCommand(string database, string mdfPath, string ldfPath)
        {
            /*
            sp_attach_db
            { [ @dbname = ] 'dbname' }
            { [ @filename1 = ] 'filename_n' } [ ,...16 ]
            */

            return String.Format("EXEC sp_attach_db @dbname=N'{0}', @filename1=N'{1}', @filename2=N'{2}';", EscapeLiteral(database), EscapeLiteral(mdfPath), EscapeLiteral(ldfPath));
        }

        public static string GetCreateDatabaseCommand(string databaseName, string mdfPath, string ldfPath)
        {
            /*
            CREATE DATABASE Sales
                ON (
                    NAME = Sales_dat,
                    FILENAME = 'C:\Sales\salesdat.mdf'
                )
                LOG ON
                (
                    NAME = Sales_log,
                    FILENAME = 'C:\Sales\salelog.ldf'
                );
            */

            StringBuilder cmd = new StringBuilder();

            cmd.Append("CREATE DATABASE [");
            // The database name is escaped as a bracketed identifier, while the logical names and
            // paths below are escaped as quoted literals.
            cmd.Append(EscapeIdentifier(databaseName));

            cmd.Append("] ON ( NAME='");
            // The logical file name is the path's file name without its extension, so
            // C:\Data\sales.mdf gives sales. The data and log files therefore need different base
            // names, or the two NAME values are equal.
            cmd.Append(EscapeLiteral(Path.GetFileNameWithoutExtension(mdfPath)));
            cmd.Append("', FILENAME='");
            cmd.Append(EscapeLiteral(mdfPath));
            cmd.Append("') LOG ON ( NAME='");
            cmd.Append(EscapeLiteral(Path.GetFileNameWithoutExtension(ldfPath)));
            cmd.Append("', FILENAME='");
            cmd.Append(EscapeLiteral(ldfPath));
            cmd.Append("')");

            return cmd.ToString();
        }

        #endregion CREATE STATEMENTS

        #region DETACH STATEMENTS

        /// <summary>
        /// The name is escaped for the Unicode literal, matching the form shown in the example
        /// comment.
        /// </summary>
        public static string GetDetachDatabaseCommand(string database)
        {
            //EXEC sp_detach_db N'AdventureWorks'
            return "EXEC sp_detach_db N'" + EscapeLiteral(database) + "'";
        }

        #endregion DETACH STATEMENTS

        #region GET STATEMENTS

        /// <summary>
        /// sys.database_files is scoped to the current database, so the result describes the files
        /// of whichever database the connection is using when the command runs.
        /// </summary>
        public static string GetGetDatabaseFilesCommand()
        {
            return "SELECT type, physical_name FROM sys.database_files;";
        }

        #endregion GET STATEMENTS

        #region ServerNotFound

        /// <summary>
        /// Seeds the chooser dialog with the connection's current settings and a message that
        /// depends on whether a server is set. The dialog's choices are written back only when the
        /// user confirms. On cancel it returns false and leaves the connection unchanged.
        /// </summary>
        public static bool HandleServerNotFound(IDataConnection connection)
        {
            SqlServerChooserDialog d = new SqlServerChooserDialog();
            // A null server name is shown as "", so the Length test below picks the first-time
            // message.
            d.SelectedServer = connection.ServerName == null ? "" : connection.ServerName;
            d.Authentication = connection.Authentication;
            d.Username = connection.Username;
            d.Password = connection.Password;
            if (d.SelectedServer.Length == 0)
                d.Flash = "Please choose the server where " + AppUtilities.AppTitle + " will interact with its databases.";
            else
                d.Flash = AppUtilities.AppTitle + " could not log onto \"" + connection.ServerName + "\".";

            // ShowDialog returns bool?, and GetValueOrDefault turns a null result into false,
            // which is handled like a cancel.
            if (d.ShowDialog().GetValueOrDefault())
            {
                connection.ServerName = d.SelectedServer;
                connection.Authentication = d.Authentication;
                connection.Username = d.Username;
                connection.Password = d.Password;

                return true;
            }

            return false;
        }

        #endregion ServerNotFound

        #region Schema functions

        /// <summary>
        /// Unwraps an IDataConnection to its InternalConnection first, so a wrapper is routed by
        /// the provider it holds. Only SqlConnection and OleDbConnection are handled; anything else
        /// throws ArgumentException.
        /// </summary>
        public static DataTable GetTableSchema(IDbConnection connection, string tableName)
        {
            if (connection is IDataConnection)
                connection = ((IDataConnection)connection).InternalConnection;

            if (connection is SqlConnection)
                return SqlGetTableSchema((SqlConnection)connection, tableName);
            
            if (connection is System.Data.OleDb.OleDbConnection)
                return OleDbGetTableSchema((System.Data.OleDb.OleDbConnection)connection, tableName);

            throw new ArgumentException("parameter 'connection' is of an unrecognized type.");
        }

        /// <summary>
        /// FillSchema with SchemaType.Source reads the column definitions and key information
        /// without loading any rows. The adapter is disposed in the finally block, but the
        /// connection is not. TableName is set afterwards so log messages and later comparisons use
        /// the requested name.
        /// </summary>
        static DataTable OleDbGetTableSchema(System.Data.OleDb.OleDbConnection connection, string tableName)
        {
            System.Data.OleDb.OleDbDataAdapter da = null;
            DataTable schema = null;

            try
            {
                schema = new DataTable();
                da = new System.Data.OleDb.OleDbDataAdapter(
                    String.Format("SELECT * FROM [{0}];", EscapeIdentifier(tableName)),
                    connection
                    );
                da.FillSchema(schema, SchemaType.Source);
                schema.TableName = tableName;
            }
            finally
            {
                if (da != null)
                    da.Dispose();
            }

            return schema;
        }

        /// <summary>
        /// Same steps as the OLE DB version. As with DbDataAdapter.FillSchema in general, a closed
        /// connection is opened for the call and closed again, while an open one is left open.
        /// </summary>
        static DataTable SqlGetTableSchema(SqlConnection connection, string tableName)
        {
            SqlDataAdapter da = null;
            DataTable schema = null;

            try
            {
                schema = new DataTable();
                da = new SqlDataAdapter(String.Format("SELECT * FROM [{0}]", EscapeIdentifier(tableName)), connection);
                da.FillSchema(schema, SchemaType.Source);
                schema.TableName = tableName;
            }
            finally
            {
                if (da != null)
                    da.Dispose();
            }

            return schema;
        }

        /// <summary>
        /// The check runs one way: every column of schema1 must exist in schema2 with the same
        /// DataType, but schema2 may have extra columns. The first mismatch is logged and returns
        /// false. The primary keys are compared last, as sets of column names.
        /// </summary>
        public static bool CompareSchemata(DataTable schema1, DataTable schema2)
        {
            int columnIndex2;

            DataColumnCollection columns1 = schema1.Columns;
            DataColumnCollection columns2 = schema2.Columns;

            // make sure that columns1 is contained in columns2
            for (int iTable1 = 0; iTable1 < columns1.Count; iTable1++)
            {
                columnIndex2 = columns2.IndexOf(columns1[iTable1].ColumnName);
                if (columnIndex2 == -1)
                {
                    AppUtilities.AppLog.WriteLine(String.Format("{0}.{1} not found.", schema2.TableName, columns1[iTable1].ColumnName));
                    return false;
                }

                // Compares CLR types only, so differences in length or nullability are not
                // detected.
                if (columns1[iTable1].DataType != columns2[columnIndex2].DataType)
                {
                    AppUtilities.AppLog.WriteLine(String.Format(
                        "{0}.{1} ({2}) != {3}.{4} ({5})",
                        schema1.TableName, columns1[iTable1].ColumnName, columns1[iTable1].DataType.Name,
                        schema2.TableName, columns2[columnIndex2].ColumnName, columns2[columnIndex2].DataType.Name
                        ));
                    return false;
                }
            }

            if (!ComparePrimaryKeys(schema1.PrimaryKey, schema2.PrimaryKey))
            {
                // The writes below assemble one log line such as "t1.PrimaryKey (id) is not the
                // same as t2.PrimaryKey (id, code)."
                AppUtilities.AppLog.Write(schema1.TableName);
                AppUtilities.AppLog.Write(".PrimaryKey (");
                string comma = "";
                foreach (DataColumn key in schema1.PrimaryKey)
                {
                    AppUtilities.AppLog.Write(comma);
                    AppUtilities.AppLog.Write(key.ColumnName);
                    comma = ", ";
                }
                AppUtilities.AppLog.Write(") is not the same as ");
                AppUtilities.AppLog.Write(schema2.TableName);
                AppUtilities.AppLog.Write(".PrimaryKey (");
                comma = "";
                foreach (DataColumn key in schema2.PrimaryKey)
                {
                    AppUtilities.AppLog.Write(comma);
                    AppUtilities.AppLog.Write(key.ColumnName);
                    comma = ", ";
                }
                AppUtilities.AppLog.WriteLine(").");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Order does not matter: the keys must have the same length and each name in key1 must be
        /// found in key2. So (a,b) equals (b,a), but (a,b) differs from (a,c). Two empty keys
        /// compare equal because foundSame starts true. Names are compared with case-sensitive
        /// ordinal ==.
        /// </summary>
        public static bool ComparePrimaryKeys(DataColumn[] key1, DataColumn[] key2)
        {
            bool foundSame = true;

            if (key1.Length != key2.Length)
                return false;

            for (int i = 0; i < key1.Length; i++)
            {
                foundSame = false;
                for (int j = 0; j < key2.Length; j++)
                {
                    if (key1[i].ColumnName == key2[j].ColumnName)
                    {
                        foundSame = true;
                        break;
                    }
                }

                // At the first key1 name with no match, the loop stops with foundSame false, and
                // that is the result.
                if (!foundSame)
                    break;
            }

            return foundSame;
        }

        /// <summary>
        /// Same as the overload below without a callback; the bool result is discarded.
        /// </summary>
        public static void ConformTableToSchema(DataTable schema, DataTable destTable, IDbConnection destConnection, bool allowDropColumn, bool comparePrimaryKey)
        {
            ConformTableToSchema(schema, destTable, destConnection, allowDropColumn, comparePrimaryKey, null);
        }

        /// <summary>
        /// Applies changes through the IDbConnection extension methods in a fixed order. It drops a
        /// differing primary key, adds missing columns, alters columns whose types differ,
        /// optionally drops columns the schema lacks, and finally adds the schema's key back if the
        /// key was dropped. destTable is only read here to decide what to change, and every path
        /// that completes returns true.
        /// </summary>
        public static bool ConformTableToSchema(DataTable schema, DataTable destTable, IDbConnection destConnection, bool allowDropColumn, bool comparePrimaryKey, DataSchemaChangedEventHandler callback)
        {
            int iDestColumn;

            // Despite its name, this holds the destination table's real name, which every change
            // call below uses.
            string sTempTable = destTable.TableName;
            bool primaryKeyDropped = false;

            // before we do anything, get rid of a differing primary key
            if (!ComparePrimaryKeys(schema.PrimaryKey, destTable.PrimaryKey))
            {
                destConnection.DropPrimaryKey(sTempTable);
                primaryKeyDropped = true;
            }

            // add missing columns and alter changed ones
            DataColumnCollection schemaColumns = schema.Columns;
            for (int i = 0; i < schemaColumns.Count; i++)
            {
                iDestColumn = destTable.Columns.IndexOf(schemaColumns[i].ColumnName);
                if (iDestColumn < 0)
                {
                    destConnection.AddColumn(sTempTable, schemaColumns[i]);
                    // The callback is told about added and dropped columns only; altered columns
                    // are not reported.
                    if (callback != null)
                        callback(new DataSchemaChangedEventArgs(DataSchemaChangeType.ColumnAdded, schemaColumns[i].ColumnName));
                }
                else
                {
                    if (schemaColumns[i].DataType != destTable.Columns[iDestColumn].DataType)
                    {
                        // A schema column typed Autonumber already matches an int destination
                        // column, so no alter is issued for that pair.
                        if (schemaColumns[i].DataType == typeof(Autonumber) && destTable.Columns[iDestColumn].DataType == typeof(int))
                            continue;

                        destConnection.AlterColumn(sTempTable, schemaColumns[i]);
                    }
                }
            }

            // perhaps we should not allow this, since we are not ever allowed to delete columns
            if (allowDropColumn)
            {
                var dstCols = destTable.Columns;
                for (int i = 0; i < dstCols.Count; i++)
                {
                    if (!schemaColumns.Contains(dstCols[i].ColumnName))
                    {
                        // A key column cannot be dropped while the key exists, so the key is
                        // dropped first, and only once. primaryKeyDropped then makes the last step
                        // restore the key.
                        if (!primaryKeyDropped && IsPrimaryKey(dstCols[i].ColumnName, destTable.PrimaryKey))
                        {
                            // make sure primary key is removed FIRST
                            destConnection.DropPrimaryKey(sTempTable);
                            primaryKeyDropped = true;
                        }

                        destConnection.DropColumn(sTempTable, dstCols[i].ColumnName);
                        if (callback != null)
                            callback(new DataSchemaChangedEventArgs(DataSchemaChangeType.ColumnDropped, dstCols[i].ColumnName));
                    }
                }
            }

            // set the primary key correctly
            if (primaryKeyDropped)
            {
                // copy primary key into a string array
                string[] primaryKeys = new string[schema.PrimaryKey.Length];
                // The key is rebuilt in the schema's column order, not from the old destination
                // key.
                for (int i = 0; i < schema.PrimaryKey.Length; i++)
                    primaryKeys[i] = schema.PrimaryKey[i].ColumnName;
                destConnection.AddPrimaryKey(sTempTable, primaryKeys, false);
            }

            return true;
        }

        /// <summary>
        /// Case-sensitive name lookup over the key columns.
        /// </summary>
        static bool IsPrimaryKey(string columnName, DataColumn[] primaryKey)
        {
            for (int i = 0; i < primaryKey.Length; i++)
            {
                if (primaryKey[i].ColumnName.Equals(columnName))
                    return true;
            }

            return false;
        }

        public static string GetCreateTableCommand(DataTable table)
        {
            return GetCreateTableCommand(table.TableName, table);
        }

        /// <summary>
        /// Each column definition comes from the GetColumnSQL extension and the definitions are
        /// joined with ", ", for example "CREATE TABLE [t] (&lt;col1&gt;, &lt;col2&gt;);". The
        /// table name goes through EscapeIdentifier, so a]b becomes [a]]b].
        /// </summary>
        public static string GetCreateTableCommand(string tableName, DataTable schema)
        {
            StringBuilder createTableCommand = new StringBuilder();

            createTableCommand.Append("CREATE TABLE [");
            createTableCommand.Append(EscapeIdentifier(tableName));
            createTableCommand.Append("] (");

            DataColumnCollection columns = schema.Columns;
            for (int i = 0; i < columns.Count; i++)
            {
                if (i > 0) createTableCommand.Append(", ");
                createTableCommand.Append(columns[i].GetColumnSQL());
            }
            createTableCommand.Append(");");

            return createTableCommand.ToString();
        }

        #endregion Schema functions

        #region State

        public static string GetState()
        {
            // Whole seconds since DateTime's year-one origin in UTC, written in base 36 by
            // PreSaveState; sub-second precision is lost.
            long state = DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond;
            return PreSaveState(state);
        }

        /// <summary>
        /// Chains PreLoadState and TryReadingState, so an out-of-range value yields
        /// DateTime.MinValue rather than an exception.
        /// </summary>
        public static DateTime ReadState(string state)
        {
            return ReadState(PreLoadState(state));
        }

        public static DateTime ReadState(long state)
        {
            DateTime date;
            // The bool result is not used; date holds DateTime.MinValue whenever reading failed.
            TryReadingState(state, out date);
            return date;
        }

        public static bool TryReadingState(long state, out DateTime date)
        {
            // Seconds times ticks-per-second; a state that overflows long or exceeds
            // DateTime.MaxValue throws, which the catch turns into MinValue.
            try
            {
                // TicksPerSecond is 10,000,000, so state 1 gives 10,000,000 ticks, one second
                // after the year-one origin.
                long ticks = checked(state * TimeSpan.TicksPerSecond);
                date = new DateTime(ticks, DateTimeKind.Utc);
                return true;
            }
            catch (Exception x)
            {
                // protect against state values that are too far in the future out of range
                date = DateTime.MinValue;
                // The failure is logged with the exception message, and the method returns false
                // with date already set to MinValue.
                AppUtilities.AppLog.WriteLine("Globals.TryReadingState: " + x.Message);
                return false;
            }
        }

        /// <summary>
        /// Produces the most significant digit first by inserting each remainder at the front.
        /// Example: 37 has remainder 1 ('2') and quotient 1, which has remainder 1 ('2'), giving
        /// "22". A zero or negative state writes nothing and returns "".
        /// </summary>
        public static string PreSaveState(long state)
        {
            StringBuilder value = new StringBuilder();
            // convert to base 36
            while (state > 0)
            {
                long index = state % basenumber;
                value.Insert(0, DataUtilities.basecharacters[(int)index]);
                state /= basenumber;
            }

            return value.ToString();
        }

        /// <summary>
        /// Same algorithm in base 62 with basecharacters62, so 62 gives remainders 0 then 1 and the
        /// result "21". PreLoadState and TryParsingState use the base-36 alphabet and do not decode
        /// this form.
        /// </summary>
        public static string PreSaveState62(long state)
        {
            StringBuilder value = new StringBuilder();
            // convert to base 62
            while (state > 0)
            {
                long index = state % 62;
                value.Insert(0, basecharacters62[(int)index]);
                state /= 62;
            }

            return value.ToString();
        }

        /// <summary>
        /// Reads right to left, multiplying each character's position in basecharacters by a
        /// growing power of 36. So "22" gives 1·1 + 1·36 = 37, and "" gives 0. The lookup is
        /// case-sensitive, so lower-case letters are not digits here.
        /// </summary>
        public static long PreLoadState(string temp)
        {
            long state = 0;
            long factor = 1;

            long value;
            for (int i = temp.Length - 1; i >= 0; i--)
            {
                value = basecharacters.IndexOf(temp[i]);
                value *= factor;
                state = state + value;
                factor *= basenumber;
            }

            return state;
        }

        /// <summary>
        /// Works like PreLoadState but returns false at the first character that is not in
        /// basecharacters. At that point state holds a partial sum of the characters to its right,
        /// so it is meaningful only after a true result.
        /// </summary>
        public static bool TryParsingState(string temp, ref long state)
        {
            state = 0;
            long factor = 1;

            long value;
            for (int i = temp.Length - 1; i >= 0; i--)
            {
                value = basecharacters.IndexOf(temp[i]);

                if (value < 0)
                    return false;

                value *= factor;

                state = state + value;
                factor *= basenumber;
            }

            return true;
        }

        #endregion State

        #region Database Access

        /// <summary>
        /// Gets the most recent [modified] value stored in the table.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static DateTime GetLastModified(IDbConnection connection, string tableName)
        {
            IDbCommand cmd = null;

            try
            {
                cmd = connection.CreateCommand();
                // Sorting in descending order puts the largest [modified] value first, and
                // ExecuteScalar returns the first column of the first row, so the newest value
                // comes back.
                cmd.CommandText = String.Format("SELECT [modified] FROM [{0}] ORDER BY [modified] DESC;", EscapeIdentifier(tableName));
                cmd.Connection = connection;
                object result = cmd.ExecuteScalar();
                // The column is expected to hold a DateTime.ToBinary value stored as a double. Any
                // other result, including null for an empty table or DBNull, becomes 0, which
                // FromBinary turns into DateTime.MinValue.
                double d = result is double ? (double)result : 0.0;
                // Convert.ToInt64 rounds the double to the nearest integer before it is decoded.
                return DateTime.FromBinary(Convert.ToInt64(d));
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
            }
        }


        /// <summary>
        /// Loads every row of a table. The schema from GetTableSchema fixes the column types, and a
        /// SELECT * reader then fills the rows in column order. When e is given, Value2 counts
        /// loaded rows toward Maximum2 from GetTableCountSafe. The reader and the command are
        /// disposed in finally, and the connection is not closed here.
        /// </summary>
        public static DataTable OpenTable(IDbConnection connection, string name, ProgressedMethodArgs e)
        {
            DataTable table = null;
            IDataReader dr = null;
            IDbCommand cmd = null;

            try
            {
                if (e != null)
                {
                    e.Value2 = 0.0;
                    e.Maximum2 = connection.GetTableCountSafe(name);
                }

                table = GetTableSchema(connection, name);
                cmd = connection.CreateCommand();
                cmd.CommandText = "SELECT * FROM [" + EscapeIdentifier(name) + "]";
                dr = cmd.ExecuteReader();

                // One buffer serves every row, because Rows.Add copies the array's values into a
                // new DataRow. Its length comes from the schema, and both the schema and the
                // reader use SELECT * on the same table, so the positions line up.
                object[] vals = new object[table.Columns.Count];
                while (dr.Read())
                {
                    dr.GetValues(vals);
                    table.Rows.Add(vals);

                    if (e != null)
                        e.Value2 += 1.0;
                }
            }
            finally
            {
                if (dr != null)
                {
                    // IsClosed guards against closing a reader that is already closed before it is
                    // disposed.
                    if (!dr.IsClosed)
                        dr.Close();
                    dr.Dispose();
                }

                if (cmd != null)
                    cmd.Dispose();
            }

            return table;
        }

        #endregion Database Access

        #region Binary conversions

        public static string BinaryToHex(byte[] bytes)
        {
            // Null or empty input gives "Null", which doubles as the SQL NULL literal for
            // FormatSQLValue.
            if (bytes == null || bytes.Length == 0) return "Null";
            // Otherwise the result is "0x" plus two upper-case hex digits per byte, so {0x0A,
            // 0xFF} gives "0x0AFF"; the capacity (n+1)*2 is exactly that length.
            StringBuilder value = new StringBuilder("0x", (bytes.Length + 1) * 2);
            for (int i = 0; i < bytes.Length; i++)
                value.Append(bytes[i].ToString("X2"));
            return value.ToString();
        }

        /// <summary>
        /// Inverse of BinaryToHex, accepting input with or without the "0x" prefix. An odd digit
        /// count drops the last digit, so "0x0AF" gives {0x0A}, and fewer than two digits give an
        /// empty array. A pair that is not hex makes byte.Parse throw FormatException.
        /// </summary>
        public static byte[] HexToBinary(string value)
        {
            if (value == null || value.Equals("Null")) return new byte[0];
            if (value.StartsWith("0x"))
                value = value.Substring(2);
            if (value.Length < 2) return new byte[0];
            byte[] bytes = new byte[value.Length / 2];

            int index;
            for (int i = 0; i < bytes.Length; i++)
            {
                index = i * 2;
                bytes[i] = byte.Parse(value.Substring(index, 2), NumberStyles.HexNumber);
            }

            return bytes;
        }

        #endregion Binary conversions

        #region SQL commands

        /// <summary>
        /// Returns a String.Format template rather than runnable SQL: {0} remains as the
        /// placeholder for the table name. Braces inside values are doubled, so formatting turns
        /// them back into single braces.
        /// </summary>
        public static string GetInsertCommand(DataRow newRow)
        {
            StringBuilder cmd = new StringBuilder();

            cmd.Append("INSERT INTO [{0}] (");
            string comma = "";
            DataColumnCollection columns = newRow.Table.Columns;
            for (int i = 0; i < columns.Count; i++)
            {
                cmd.Append(comma);
                cmd.Append("[");
                cmd.Append(columns[i].ColumnName);
                cmd.Append("]");
                comma = ", ";
            }
            cmd.Append(") VALUES (");
            comma = "";
            string value;
            for (int i = 0; i < columns.Count; i++)
            {
                cmd.Append(comma);

                value = DataUtilities.FormatSQLValue(newRow[i], columns[i].DataType);

                // these are necessary to prevent curly brackets from being
                // parsed improperly by string.Format()
                value = value.Replace("{", "{{");
                value = value.Replace("}", "}}");
                cmd.Append(value);
                comma = ", ";
            }
            cmd.Append(");");

            return cmd.ToString();
        }

        public static string GetDeleteCommand(DataRow newRow)
        {
            // The row must have an "id" column holding a Guid; otherwise the unboxing cast throws.
            return GetDeleteCommand((Guid)newRow["id"]);
        }

        public static string GetDeleteCommand(Guid id)
        {
            // Also a String.Format template. After formatting, "{{" and "}}" collapse to single
            // braces, so the id appears as {guid {…}} and every {0} becomes the table name.
            return "DELETE FROM [{0}] WHERE (([{0}].[id])={{guid {{" + id + "}}}});";
        }

        /// <summary>
        /// Emits a SET entry only for columns whose value differs under CompareValues. newRow is
        /// read by position and currentRow by name, so the two rows may come from tables with
        /// different column orders. The result is a String.Format template with {0} for the table
        /// name.
        /// </summary>
        public static string GetUpdateCommand(DataRow newRow, DataRow currentRow)
        {
            StringBuilder cmd = new StringBuilder();
            string comma = "";

            cmd.Append("UPDATE [{0}] SET ");
            DataColumnCollection columns = newRow.Table.Columns;
            string columnName;

            int changes = 0;
            string value;
            for (int i = 0; i < columns.Count; i++)
            {
                columnName = columns[i].ColumnName;

                // compare with our own method, which handles columns with a null value
                if (!CompareValues(newRow[i], currentRow[columns[i].ColumnName]))
                {
                    // "modified3" is written when it differs but does not count as a change, so a
                    // row whose only difference is that column produces "".
                    if (!columnName.Equals("modified3"))
                        changes++;

                    cmd.Append(comma);
                    cmd.Append("[");
                    cmd.Append(columnName);
                    cmd.Append("]= ");

                    value = DataUtilities.FormatSQLValue(newRow[i], columns[i].DataType);
                    // these are necessary to prevent curly brackets from being
                    // parsed improperly by string.Format()
                    value = value.Replace("{", "{{");
                    value = value.Replace("}", "}}");
                    cmd.Append(value);

                    comma = ", ";
                }
            }

            if (changes == 0)
                return "";

            cmd.Append(" WHERE (([{0}].[id])={{guid {{");
            // The id is appended as is; the braces around it in the WHERE text are doubled so they
            // survive String.Format.
            cmd.Append(newRow["id"]);
            cmd.Append("}}}});");

            return cmd.ToString();
        }

        /// <summary>
        /// Runnable form with the escaped table name written in place. No brace doubling is done,
        /// because the result is not a format template.
        /// </summary>
        public static string GetInsertCommand(string tableName, DataRow newRow)
        {
            StringBuilder cmd = new StringBuilder();

            cmd.Append("INSERT INTO [");
            cmd.Append(EscapeIdentifier(tableName));
            cmd.Append("] (");
            DataColumnCollection columns = newRow.Table.Columns;
            for (int i = 0; i < columns.Count; i++)
            {
                if (i > 0) cmd.Append(", ");
                cmd.Append("[");
                cmd.Append(columns[i].ColumnName);
                cmd.Append("]");
            }
            cmd.Append(") VALUES (");
            string value;
            for (int i = 0; i < columns.Count; i++)
            {
                if (i > 0) cmd.Append(", ");
                value = DataUtilities.FormatSQLValue(newRow[i], columns[i].DataType);

                cmd.Append(value);
            }
            cmd.Append(");");

            return cmd.ToString();
        }

        public static string GetDeleteCommand(string tableName, DataRow newRow)
        {
            return GetDeleteCommand(tableName, (Guid)newRow["id"]);
        }

        /// <summary>
        /// Example: table "t" gives DELETE FROM [t] WHERE (([t].[id])='&lt;id&gt;'); with the Guid
        /// quoted by FormatSQLValue.
        /// </summary>
        public static string GetDeleteCommand(string tableName, Guid id)
        {
            StringBuilder cmd = new StringBuilder();
            cmd.Append("DELETE FROM [");
            cmd.Append(EscapeIdentifier(tableName));
            cmd.Append("] WHERE (([");
            cmd.Append(EscapeIdentifier(tableName));
            cmd.Append("].[id])=");
            cmd.Append(DataUtilities.FormatSQLValue(id));
            cmd.Append(");");

            return cmd.ToString();
        }

        /// <summary>
        /// Uses the same change detection and "modified3" rule as the template overload, but emits
        /// final SQL with the escaped table name and an id formatted from its runtime type.
        /// </summary>
        public static string GetUpdateCommand(string tableName, DataRow newRow, DataRow currentRow)
        {
            StringBuilder cmd = new StringBuilder();
            bool comma = false;

            cmd.Append("UPDATE [");
            cmd.Append(EscapeIdentifier(tableName));
            cmd.Append("] SET ");
            DataColumnCollection columns = newRow.Table.Columns;
            string columnName;

            int changesCount = 0;
            string value;
            for (int i = 0; i < columns.Count; i++)
            {
                columnName = columns[i].ColumnName;

                // compare with our own method, which handles columns with a null value
                if (!CompareValues(newRow[i], currentRow[columns[i].ColumnName]))
                {
                    if (!columnName.Equals("modified3"))
                        changesCount++;

                    if (comma) cmd.Append(", ");
                    cmd.Append("[");
                    cmd.Append(columnName);
                    cmd.Append("]= ");
                    value = DataUtilities.FormatSQLValue(newRow[i], columns[i].DataType);

                    cmd.Append(value);

                    comma = true;
                }
            }

            if (changesCount == 0)
                return "";

            cmd.Append(" WHERE (([");
            cmd.Append(EscapeIdentifier(tableName));
            cmd.Append("].[id])=");
            cmd.Append(DataUtilities.FormatSQLValue(newRow["id"]));
            cmd.Append(");");

            return cmd.ToString();
        }

        #endregion SQL commands

        #region Format values

        /// <summary>
        /// Both arrays must be non-null, because Length is read without a check; the bytes are then
        /// compared one by one.
        /// </summary>
        public static bool CompareBinary(byte[] data1, byte[] data2)
        {
            if (data1.Length != data2.Length)
                return false;

            for (int i = 0; i < data1.Length; i++)
            {
                if (!data1[i].Equals(data2[i]))
                    return false;
            }

            return true;
        }

        // This method overcomes the lack of support in the framework to compare
        // DataRow objects that may contain a null value for a certain column.
        public static bool CompareValues (object value1, object value2)
        {
            // Null and DBNull count as the same missing value.
            bool bNull1 = value1 == null || value1.Equals(System.DBNull.Value);
            bool bNull2 = value2 == null || value2.Equals(System.DBNull.Value);

            // Two missing values are equal, and a missing first value against a present second
            // value is unequal.
            if (bNull1) return bNull2;

            // it appears that the second value is cast as a binary, so do the same here
            switch (value1.GetType().Name)
            {
                case "Array":
                case "Byte[]":
                    // value1 is cast to byte[], and a missing value2 becomes an empty array, so an
                    // empty byte array equals a missing value. A non-null value2 of another type
                    // makes the cast throw InvalidCastException.
                    return DataUtilities.CompareBinary(
                        (byte[])value1, bNull2 ? new byte[0] : (byte[])value2
                        );

                case "Byte":
                case "Decimal":
                case "Double":
                case "Int16":
                case "Int32":
                case "Int64":
                case "SByte":
                case "Single":
                case "UInt16":
                case "UInt32":
                case "UInt64":
                case "Char":
                case "Boolean":
                case "String":
                case "DateTime":
                case "Guid":
                    return value1.Equals(value2);
            }

            // Uses value1's Equals, so boxed types must match: 1 as Int32 against 1 as Int64 is
            // unequal.
            return value1.Equals(value2);
        }

        public static string FormatSQLValue(object value)
        {
            // Uses the value's runtime type and no length limit; null becomes "Null", and DBNull
            // also becomes "Null" through the three-argument overload.
            if (value == null) return "Null";
            return FormatSQLValue(value, value.GetType(), 0);
        }

        public static string FormatSQLValue(object value, Type type)
        {
            return FormatSQLValue(value, type, 0);
        }

        /// <summary>
        /// Renders a T-SQL literal chosen by type.Name, which is the declared column type and not
        /// necessarily the value's own type. A length greater than 0 truncates strings to that many
        /// characters. Unknown type names are logged and written as Null.
        /// </summary>
        public static string FormatSQLValue(object value, Type type, int length)
        {
            bool isNull = value == null || value == System.DBNull.Value;
            string sValue;

            if (isNull)
                return "Null";

            switch (type.Name)
            {
                // value as byte[] is null for a value that is not a byte array, and BinaryToHex
                // writes that as "Null".
                case "Array": case "Byte[]": return DataUtilities.BinaryToHex(value as byte[]);
                // The invariant culture keeps '.' as the decimal separator, so 1.5m gives "1.5"
                // even in locales that write "1,5".
                case "Byte": case "Decimal": case "Int16": case "Int32": case "Int64": case "SByte": case "Single": case "UInt16": case "UInt32": case "UInt64": return Convert.ToString(value, CultureInfo.InvariantCulture);
                case "Double": return Convert.ToString(value, CultureInfo.InvariantCulture);
                // Booleans become the bare digits 1 and 0.
                case "Boolean": if (!((bool)value)) return "0"; return "1";
                case "Char": case "String":
                    sValue = value.ToString();
                    // Truncation runs before quotes are doubled, so a cut never splits a "''"
                    // pair and the literal always closes.
                    if (length > 0 && sValue.Length > length) sValue = sValue.Substring(0, length);
                    // Example: "O'Neil" with length 3 is cut to "O'N" and written as N'O''N'; the
                    // N prefix makes it a Unicode literal.
                    return "N'" + sValue.Replace("'", "''") + "'";
                // Formatting with the invariant culture gives month, day and year followed by
                // 24-hour time, inside single quotes.
                case "DateTime": if (value is DateTime) return "'" + ((DateTime)value).ToString(CultureInfo.InvariantCulture) + "'"; return "'" + value.ToString() + "'";
                // Guid.ToString gives the hyphenated 32-digit form without braces, which is quoted
                // as a string literal.
                case "Guid": return "'" + value.ToString() + "'";
                default: AppUtilities.AppLog.WriteLine("DataUtilities.FormatSQLValue: Unhandled type: '" + type.Name + "'"); return "Null";
            }
        }

        #endregion Format values

    }
}
