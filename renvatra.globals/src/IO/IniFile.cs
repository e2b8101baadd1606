using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using RENVATRA.Data;

namespace RENVATRA.IO
{
    /// <summary>
    /// Encapsulates a single INI file.
    /// </summary>
    public class IniFile : INotifyPropertyChanged, ISupportsTransactions
    {
        private string path;
        private Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>();
        private bool suppressEvent;
        private bool hasChanges;

        // When SaveOnChange is true, any change to the the INI file
        // instantly writes the updated state to disk. This is useful
        // because it prevents against data corruption e.g. when the
        // application crashes.

        protected bool SaveOnChange
        {
            // Saving on change is on only while no BeginChanges block is open; nested blocks are
            // counted.
            get { return openChangeBlocks == 0; }
        }

        private int openChangeBlocks = 0;

        /// <summary>
        /// Gets or sets the value of the specified property.
        /// </summary>
        public string this[string section, string property]
        {
            get { return GetString(section, property, ""); }
            set { SetString(section, property, value); }
        }

        /// <summary>
        /// Gets whether writable properties have changed since the state was last saved.
        /// </summary>
        public bool HasChanges
        {
            get { return hasChanges; }
        }

        /// <summary>
        /// Gets the full path to the INI file.
        /// </summary>
        public string IniLocation
        {
            get { return path; }
        }

        /// <summary>
        /// Gets the collection of sections within the INI file.
        /// </summary>
        public IEnumerable<string> Sections
        {
            get
            {
                return sections.Keys;
            }
        }

        //============================================================
        // Constructor
        //============================================================
        public IniFile(string path)
        {
            this.path = path;

            // The write counter is static and shared by every IniFile on the same path string;
            // differently spelled paths to one file get separate counters.
            if (isFileOpenForWriting.ContainsKey(path) == false)
                isFileOpenForWriting[path] = 0;

            if (File.Exists(this.path))
                Load(suppressEvent: true);
            else
                OnCreateIni();
        }

        /// <summary>
        /// Gets whether the specified section and property exist in the INI file.
        /// </summary>
        public bool Contains(string section, string property)
        {
            if (sections.ContainsKey(section) == false)
                return false;

            Dictionary<string, string> properties = sections[section];
            return (properties.ContainsKey(property));
        }

        /// <summary>
        /// Returns the value of the property or false if it does not exist or
        /// cannot be converted to the requested type.
        /// </summary>
        public bool GetBool(string section, string property)
        {
            return GetBool(section, property, false);
        }

        /// <summary>
        /// Returns the value of the property or the specified default if it does
        /// not exist or cannot be converted to the requested type.
        /// </summary>
        public bool GetBool(string section, string property, bool defaultValue)
        {
            bool value;
            string s = GetString(section, property, defaultValue.ToString());
            if (bool.TryParse(s, out value) == false)
                return defaultValue;
            else
                return value;
        }

        /// <summary>
        /// Returns the value of the property or zero if it does not exist or
        /// cannot be converted to the requested type.
        /// </summary>
        public double GetDouble(string section, string property)
        {
            return GetDouble(section, property, 0);
        }

        /// <summary>
        /// Returns the value of the property or the specified default if it does
        /// not exist or cannot be converted to the requested type.
        /// </summary>
        public double GetDouble(string section, string property, double defaultValue)
        {
            double value;
            string s = GetString(section, property, defaultValue.ToString());
            if (double.TryParse(s, out value) == false)
                return defaultValue;
            else
                return value;
        }

        /// <summary>
        /// Returns the value of the property or the specified default if it does
        /// not exist or cannot be converted to the requested type.
        /// </summary>
        public T GetEnum<T>(string section, string property, T defaultValue)
        {
            string s = GetString(section, property, "");
            return DataUtilities.ParseEnum<T>(s, defaultValue);
        }

        /// <summary>
        /// Returns the value of the property or Guid.Empty if it does not exist or
        /// cannot be converted to the requested type.
        /// </summary>
        public Guid GetGuid(string section, string property)
        {
            return GetGuid(section, property, Guid.Empty);
        }

        /// <summary>
        /// Returns the value of the property or the specified default if it does
        /// not exist or cannot be converted to the requested type.
        /// </summary>
        public Guid GetGuid(string section, string property, Guid defaultValue)
        {
            try
            {
                // The Guid constructor throws on bad text, which is caught so any unparsable value
                // yields the default.
                return new Guid(GetString(section, property, defaultValue.ToString()));
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Returns the value of the property or zero if it does not exist or
        /// cannot be converted to the requested type.
        /// </summary>
        public int GetInt32(string section, string property)
        {
            return GetInt32(section, property, 0);
        }

        /// <summary>
        /// Returns the value of the property or the specified default if it does
        /// not exist or cannot be converted to the requested type.
        /// </summary>
        public int GetInt32(string section, string property, int defaultValue)
        {
            int value;
            string s = GetString(section, property, defaultValue.ToString());
            if (int.TryParse(s, out value) == false)
                return defaultValue;
            else
                return value;
        }

        /// <summary>
        /// Returns the value of the property or an empty array if it does not exist.
        /// </summary>
        public string[] GetMultiString(string section, string property)
        {
            return GetMultiString(section, property, new string[] { });
        }

        /// <summary>
        /// Returns the value of the property or the specified default if it does
        /// not exist.
        /// </summary>
        public string[] GetMultiString(string section, string property, string[] defaultValue)
        {
            // A missing or empty value returns the default array itself.
            string compressedValue = GetString(section, property, null);
            if (compressedValue == null)
                return defaultValue;
            return ExplodeStrings(compressedValue);
        }

        /// <summary>
        /// Returns the value of the property or an empty string if it does not exist.
        /// </summary>
        public string GetString(string section, string property)
        {
            return GetString(section, property, "");
        }

        /// <summary>
        /// Returns the value of the property or the specified default if it does
        /// not exist.
        /// </summary>
        public string GetString(string section, string property, string defaultValue)
        {
            if (sections.ContainsKey(section))
            {
                Dictionary<string, string> d = sections[section];
                if (d.ContainsKey(property))
                {
                    string s = d[property];
                    // An empty stored value is treated as missing, so the default is returned for
                    // "key=".
                    if (s.Length > 0)
                        return d[property];
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Sets the value of the property.
        /// </summary>
        public void SetBool(string section, string property, bool value)
        {
            SetString(section, property, value.ToString());
        }

        /// <summary>
        /// Sets the value of the property.
        /// </summary>
        public void SetDouble(string section, string property, double value)
        {
            SetString(section, property, value.ToString());
        }

        /// <summary>
        /// Sets the value of the property.
        /// </summary>
        public void SetEnum<T>(string section, string property, T value)
        {
            SetString(section, property, value.ToString());
        }

        /// <summary>
        /// Sets the value of the property.
        /// </summary>
        public void SetGuid(string section, string property, Guid value)
        {
            SetString(section, property, value.ToString("N"));
        }

        /// <summary>
        /// Sets the value of the property.
        /// </summary>
        public void SetInt32(string section, string property, int value)
        {
            SetString(section, property, value.ToString());
        }

        /// <summary>
        /// Sets the value of the property.
        /// </summary>
        public void SetMultiString(string section, string property, string[] value)
        {
            SetString(section, property, CompressStrings(value));
        }

        /// <summary>
        /// Sets the value of the property.
        /// </summary>
        public void SetString(string section, string property, string value)
        {
            if (sections.ContainsKey(section) == false)
                sections.Add(section, new Dictionary<string, string>());

            Dictionary<string, string> d = sections[section];

            if (d.ContainsKey(property) == false)
            {
                d.Add(property, value);
                if (suppressEvent == false)
                {
                    hasChanges = true;
                    // The file is written before listeners are told, so handlers see the saved
                    // state on disk.
                    if (SaveOnChange)
                        Save();
                    OnIniPropertyAdded(new IniPropertyChangedEventArgs(this, section, property));
                }
            }
            else if (d[property] != value)
            {
                d[property] = value;
                if (suppressEvent == false)
                {
                    hasChanges = true;
                    if (SaveOnChange)
                        Save();
                    OnIniPropertyChanged(new IniPropertyChangedEventArgs(this, section, property));
                }
            }
        }

        //============================================================
        // ISupportsTransactions implementation
        //============================================================
        public void BeginChanges()
        {
            openChangeBlocks++;
        }
        public void CommitChanges()
        {
            // An unmatched commit is ignored instead of making the counter negative.
            if (openChangeBlocks <= 0)
                return;
            openChangeBlocks--;
            if (openChangeBlocks == 0)
                Save();
        }
        public void RevertChanges()
        {
            // Revert drops every open block, even nested ones, and rereads the file without
            // events, discarding unsaved edits.
            openChangeBlocks = 0;
            Load(suppressEvent: true);
        }

        private void Load(bool suppressEvent)
        {
            // While suppressEvent is set, SetString neither marks changes nor saves, so loading
            // does not rewrite the file it reads.
            this.suppressEvent = suppressEvent;

            sections.Clear();
            string[] lines = File.ReadAllLines(path);
            int index;
            string section = "";
            string property;
            foreach (string line in lines)
            {
                index = line.IndexOf('=');
                // A line whose '=' is at index 0 or absent is read as a possible section header;
                // lines before any header go in the section named "".
                if (index > 0)
                {
                    property = line.Substring(0, index);
                    // A repeated key keeps its last value; keys and values are not trimmed.
                    this[section, property] = line.Substring(index + 1);
                }
                else
                {
                    string header = line.Trim();
                    // Brackets are removed anywhere in the line, so "[a]b]" names section "ab".
                    header = header.Replace("[", "");
                    header = header.Replace("]", "");
                    if (header.Length != 0)
                        section = header;
                }
            }

            hasChanges = false;
            this.suppressEvent = false;


            OnLoad();
        }

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        public event IniPropertyChangedEventHandler IniPropertyChanged;
        public event IniPropertyChangedEventHandler IniPropertyAdded;

        protected virtual void OnIniPropertyChanged(IniPropertyChangedEventArgs e)
        {
            if (IniPropertyChanged != null)
                IniPropertyChanged(this, e);

            // PropertyChanged carries only the property name, so listeners cannot tell which
            // section changed.
            OnPropertyChanged(new PropertyChangedEventArgs(e.Property));
        }
        protected virtual void OnIniPropertyAdded(IniPropertyChangedEventArgs e)
        {
            if (IniPropertyAdded != null)
                IniPropertyAdded(this, e);
        }
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        #endregion

        #region Helpers

        private static string[] ExplodeStrings(string value)
        {
            // Split is the inverse of CompressStrings only when no element contains "||";
            // {"a","b"} is stored as "a||b".
            return value.Split(new string[] { "||" }, StringSplitOptions.None);
        }
        private static string CompressStrings(string[] value)
        {
            string compressedValue = "";

            string delim = "";
            foreach (string s in value)
            {
                compressedValue += delim + s;
                delim = "||"; // next iteration, prefix each string
            }

            return compressedValue;
        }

        #endregion

        #region Serialization

        protected virtual void OnCreateIni()
        {
        }

        protected virtual void OnLoad()
        {
        }

        protected void Save()
        {
            if (HasChanges == false)
                return;

            // The counter is read before it is raised, so the first save sees 0; the log entry
            // only fires when two earlier saves on the path are still counted.
            int count = isFileOpenForWriting[path]++;
            if (count > 1)
            {
                AppUtilities.AppLog.WriteLine("IniFile.Save: beginning " + count.ToNumeral() + " save operation on " + Path.GetFileName(path));
                AppUtilities.AppLog.WriteLine(CallStack.GetMethods(1).WithinThisProject.Limit(7));
            }

            // Pack the data into the INI format.
            StringBuilder sb = new StringBuilder();
            foreach (string sectionKey in sections.Keys)
            {
                sb.AppendFormat("[{0}]\r\n", sectionKey);
                foreach (string propertyKey in sections[sectionKey].Keys)
                    sb.AppendFormat("{0}={1}\r\n", propertyKey, sections[sectionKey][propertyKey]);
                sb.AppendLine();
            }

            // Write the packed text to the file
            File.WriteAllText(path, sb.ToString());

            // Reset change flag
            hasChanges = false;

            // If the write throws, this decrement is skipped and the counter stays raised for the
            // path.
            isFileOpenForWriting[path] -= 1;
        }

        static Dictionary<string, int> isFileOpenForWriting = new Dictionary<string, int>();

        #endregion
    }

    #region IniPropertyChangedEventArgs

    public sealed class IniPropertyChangedEventArgs : EventArgs
    {
        private IniFile iniFile;
        private string section;
        private string property;

        //============================================================
        // Constructor
        //============================================================
        public IniPropertyChangedEventArgs(IniFile iniFile, string section, string property)
        {
            this.iniFile = iniFile;
            this.section = section;
            this.property = property;
        }

        public IniFile IniFile
        {
            get { return iniFile; }
        }
        public string Section
        {
            get { return section; }
        }
        public string Property
        {
            get { return property; }
        }
    }

    #endregion
}
