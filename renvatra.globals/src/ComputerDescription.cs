/*
 * Collects a snapshot of the local machine's hardware and software through WMI queries and renders
 * it as an HTML table. Get runs one SELECT * query per WMI class through GetObjects. It walks each
 * returned collection and copies chosen properties into a new instance and its nested Processor
 * and LogicalDisk structs, then asks the configured database connection for the SQL Server
 * version. All of that runs in one try block, so a failure is logged and whatever was filled in so
 * far is returned. ToHtml reads the values back, skips rows with missing data, and uses the
 * structs' ToString formatting for processor and disk lines.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Text;
using RENVATRA.Data;
using RENVATRA.IO;

namespace RENVATRA {
	public sealed class ComputerDescription {
		/// <summary>
		/// Bytes of free physical memory; stays null when WMI gave no value.
		/// </summary>
		public long? FreeRAM { get; private set; }
		/// <summary>
		/// The three lists are created empty by the constructor and filled only by Get, so readers
		/// can check Count without a null test.
		/// </summary>
		public List<LogicalDisk> LogicalDisks { get; private set; }
		public string Make { get; private set; }
		public string Name { get { return Environment.MachineName; } }
		/// <summary>
		/// "Microsoft Windows XP Professional Service Pack 2 (5.1.2600) (32-bit)".
		/// </summary>
		public string OS { get; private set; }
		public List<Processor> Processors { get; private set; }
		public List<string> Products { get; private set; }
		/// <summary>
		/// "04.00.1239".
		/// </summary>
		public string SqlServerVersion { get; private set; }
		/// <summary>
		/// Bytes of total physical memory, taken unconverted from TotalPhysicalMemory; null when
		/// not reported.
		/// </summary>
		public long? TotalRAM { get; private set; }

		/// <summary>
		/// Private, so instances come only from Get.
		/// </summary>
		private ComputerDescription() {
			LogicalDisks = new List<LogicalDisk>();
			Products = new List<string>();
			Processors = new List<Processor>();
		}
		/// <summary>
		/// Win32_Product is queried only when getProducts is true, so Products stays empty
		/// otherwise.
		/// </summary>
		public static ComputerDescription Get(bool getProducts) {
			ComputerDescription cd = new ComputerDescription();
			try {
				object propertyValue;

				ManagementObjectCollection osCollection = GetObjects("Win32_OperatingSystem");
				ManagementObjectCollection computerSystemCollection = GetObjects("Win32_ComputerSystem");
				ManagementObjectCollection logicalDiskCollection = GetObjects("Win32_LogicalDisk");
				ManagementObjectCollection processorCollection = GetObjects("Win32_Processor");
				GetObjects("Win32_PhysicalMemory");
				// NOTE: Querying for Win32_Product is a very time consuming operation.
				ManagementObjectCollection products = getProducts ? GetObjects("Win32_Product") : null;

				// TryGettingProperty returns true with a null value when the property exists but
				// is empty, hence the extra null checks. Make is set only when both Manufacturer
				// and Model are non-empty, trimmed and joined by a space. If several objects are
				// returned, the last one's values win.
				if (computerSystemCollection != null) {
					foreach (ManagementObject o in computerSystemCollection) {
						// "Dell Computer Corporation OptiPlex GX620".
						if (o.Properties.TryGettingProperty("Manufacturer", out propertyValue)) {
							string s = propertyValue as string;
							if (!string.IsNullOrEmpty(s)) {
								if (o.Properties.TryGettingProperty("Model", out propertyValue)) {
									string model = propertyValue as string;
									if (!string.IsNullOrEmpty(model))
										cd.Make = s.Trim() + " " + model.Trim();
								}
							}
						}
						if (o.Properties.TryGettingProperty("TotalPhysicalMemory", out propertyValue) && propertyValue != null)
							cd.TotalRAM = Convert.ToInt64(propertyValue);
					}
				}

				// The OS text is the Caption, or "Unknown" when it is missing or empty, followed
				// by CSDVersion and Version, each after a space, and the architecture in
				// parentheses. For example "Windows 7", "Service Pack 1", "6.1.7601" and "64-bit"
				// give "Windows 7 Service Pack 1 6.1.7601 (64-bit)".
				if (osCollection != null) {
					foreach (ManagementObject o in osCollection) {
						StringBuilder osName = new StringBuilder();
						if (o.Properties.TryGettingProperty("Caption", out propertyValue) && !string.IsNullOrEmpty(propertyValue as string))
							osName.Append(propertyValue.ToString().Trim());
						else
							osName.Append("Unknown");
						if (o.Properties.TryGettingProperty("CSDVersion", out propertyValue)) {
							osName.Append(" ");
							osName.Append(propertyValue);
						}
						if (o.Properties.TryGettingProperty("Version", out propertyValue)) {
							osName.Append(" ");
							osName.Append(propertyValue);
						}
						if (o.Properties.TryGettingProperty("OSArchitecture", out propertyValue)) {
							osName.Append(" (");
							osName.Append(propertyValue);
							osName.Append(")");
						}
						cd.OS = osName.ToString();
						// FreePhysicalMemory is reported in kilobytes, unlike TotalPhysicalMemory,
						// so it is converted to bytes before going through the same byte formatter.
						if (o.Properties.TryGettingProperty("FreePhysicalMemory", out propertyValue) && propertyValue != null)
							cd.FreeRAM = Convert.ToInt64(propertyValue) * Units.KilobyteSize;
					}
				}

				if (processorCollection != null) {
					// One Processor per WMI object; MaxClockSpeed 2400 and DataWidth 64 become
					// "2400MHz" and "64-bit", and fields whose property is absent stay null.
					foreach (ManagementObject o in processorCollection) {
						Processor p = new Processor();
						if (o.Properties.TryGettingProperty("Name", out propertyValue))
							p.Name = propertyValue as string;
						if (o.Properties.TryGettingProperty("MaxClockSpeed", out propertyValue) && propertyValue != null)
							p.MaxSpeed = propertyValue.ToString() + "MHz";
						if (o.Properties.TryGettingProperty("DataWidth", out propertyValue) && propertyValue != null)
							p.Width = propertyValue.ToString() + "-bit";
						cd.Processors.Add(p);
					}
				}

				if (logicalDiskCollection != null) {
					// One LogicalDisk per WMI object. Size and FreeSpace are stored as bytes and
					// stay null when WMI reports null.
					foreach (ManagementObject o in logicalDiskCollection) {
						LogicalDisk ld = new LogicalDisk();
						if (o.Properties.TryGettingProperty("DeviceID", out propertyValue))
							ld.ID = propertyValue as string;
						if (o.Properties.TryGettingProperty("Description", out propertyValue))
							ld.Caption = propertyValue as string;
						if (o.Properties.TryGettingProperty("Size", out propertyValue) && propertyValue != null)
							ld.Capacity = Convert.ToInt64(propertyValue);
						if (o.Properties.TryGettingProperty("FreeSpace", out propertyValue) && propertyValue != null)
							ld.FreeSpace = Convert.ToInt64(propertyValue);
						if (o.Properties.TryGettingProperty("FileSystem", out propertyValue))
							ld.FileSystem = propertyValue as string;
						if (o.Properties.TryGettingProperty("Compressed", out propertyValue)) {
							bool b;
							if (bool.TryParse(propertyValue as string, out b))
								ld.IsCompressed = b;
						}
						cd.LogicalDisks.Add(ld);
					}
				}
				
				// A product is kept only when its Vendor starts with "Microsoft", ignoring case. A
				// leading "Microsoft " (ten characters, case-sensitive) is cut from the name and
				// the version is appended, so "Microsoft Foo Tools" with version "1.2" becomes
				// "Foo Tools 1.2".
				if (products != null) {
					foreach (ManagementObject o in products) {
						// "Vendor" = "Microsoft Corporation"  OR  "Microsoft Corp"
						if (o.Properties.TryGettingProperty("Vendor", out propertyValue) && propertyValue != null
							&& (propertyValue as string).StartsWith("Microsoft", StringComparison.CurrentCultureIgnoreCase)
							&& o.Properties.TryGettingProperty("Name", out propertyValue)) {
							string name = propertyValue as string;
							if (!string.IsNullOrEmpty(name)) {
								if (name.StartsWith("Microsoft "))
									name = name.Substring(10);
								StringBuilder product = new StringBuilder();
								product.Append(name);
								if (o.Properties.TryGettingProperty("Version", out propertyValue)) {
									product.Append(" ");
									product.Append(propertyValue);
								}
								cd.Products.Add(product.ToString());
							}
						}
					}
					// Sorted with string.CompareTo, which uses the current culture.
					cd.Products.Sort(delegate(string a, string b) {
						return a.CompareTo(b);
					});
				}

				// The SQL Server version is fetched last, so an exception in any earlier step
				// leaves it null and ToHtml then omits its row.
				RenvatraDatabaseAppPreferences appPreferences = new RenvatraDatabaseAppPreferences();
				SqlConnectionEx connection = new SqlConnectionEx(appPreferences);
				cd.SqlServerVersion = connection.GetSeverVersion();
			} catch (Exception ex) {
				// Exceptions from the queries, the property parsing or the database call are
				// logged instead of propagated, and the partly filled instance is still returned.
				AppUtilities.AppLog.WriteEx(ex, false);
			}
			return cd;
		}

		/// <summary>
		/// Generates a table containing all the properties of this object.  The table's "valign" is set to "top" to embed it 
		/// in another HTML document, and cellpadding=0 and cellspacing=0 are used for a compact table.
		/// </summary>
		public string ToHtml() {
			StringBuilder sb = new StringBuilder();
			sb.Append("<table cellpadding=0 cellspacing=0 border=0>");
			sb.Append("<tr valign=\"top\">");
			sb.Append("<td><span style=\"font-weight:bold\">Computer: </span></td><td>");
			// Make and OS rows are always written; a null value appends nothing and leaves an
			// empty cell.
			sb.Append(this.Make);
			sb.Append("</td></tr>");
			sb.Append("<tr valign=\"top\">");
			sb.Append("<td><span style=\"font-weight:bold\">Operating system: </span></td><td>");
			sb.Append(this.OS);
			sb.Append("</td></tr>");
			if (this.SqlServerVersion != null) {
				sb.Append("<tr valign=\"top\">");
				sb.Append("<td><span style=\"font-weight:bold\">SQL Server: </span></td><td>");
				sb.Append(this.SqlServerVersion);
				sb.Append("</td></tr>");
			}
			sb.Append("<tr valign=\"top\">");
			sb.Append("<td><span style=\"font-weight:bold\">Machine name: </span></td><td>");
			sb.Append(this.Name);
			sb.Append("</td></tr>");
			// The RAM cell reads "free of total free" when both are known, only the total when
			// free is unknown, and "free free" when only free is known.
			if (this.TotalRAM != null || this.FreeRAM != null) {
				sb.Append("<tr valign=\"top\">");
				sb.Append("<td><span style=\"font-weight:bold\">Physical RAM: </span></td><td>");
				if (this.FreeRAM != null)
					sb.Append(StringUtilities.SizeInBytesToString(this.FreeRAM.Value));
				if (this.TotalRAM != null) {
					if (this.FreeRAM != null)
						sb.Append(" of ");
					sb.Append(StringUtilities.SizeInBytesToString(this.TotalRAM.Value));
				}
				if (this.FreeRAM != null)
					sb.Append(" free");
				sb.Append("</td></tr>");
			}
			// Processor, disk and product rows are omitted when their list is empty; entries are
			// separated by line breaks.
			if (this.Processors.Count > 0) {
				sb.Append("<tr valign=\"top\">");
				sb.Append("<td><span style=\"font-weight:bold\">Processors: </span></td><td>");
				for (int loop = 0; loop < this.Processors.Count; loop++) {
					if (loop > 0)
						sb.Append("<br/>");
					sb.Append(this.Processors[loop].ToString());
				}
				sb.Append("</td></tr>");
			}
			if (this.LogicalDisks.Count > 0) {
				sb.Append("<tr valign=\"top\">");
				sb.Append("<td><span style=\"font-weight:bold\">Logical disks: </span></td><td>");
				for (int loop = 0; loop < this.LogicalDisks.Count; loop++) {
					if (loop > 0)
						sb.Append("<br/>");
					sb.Append(this.LogicalDisks[loop].ToString());
				}
				sb.Append("</td></tr>");
			}

			if (this.Products.Count > 0) {
				sb.Append("<tr valign=\"top\">");
				sb.Append("<td><span style=\"font-weight:bold\">Microsoft products: </span></td><td>");
				for (int loop = 0; loop < this.Products.Count; loop++) {
					if (loop > 0)
						sb.Append("<br/>");
					sb.Append(this.Products[loop]);
				}
				sb.Append("</td></tr>");
			}
			return sb.ToString();
		}

		/// <summary>
		/// Builds "SELECT * FROM " plus the class name. If creating the searcher or running Get
		/// throws, the message is logged and null is returned, so callers skip that section.
		/// </summary>
		private static ManagementObjectCollection GetObjects(string objectName) {
			ManagementObjectSearcher searcher = null;
			try {
				searcher = new ManagementObjectSearcher("SELECT * FROM " + objectName);
				return searcher.Get();
			} catch (Exception e) {
				AppUtilities.AppLog.WriteLine("Program.GetObjects: " + e.Message);
			}
			return null;
		}

		public struct Processor {
			public string Name { get; internal set; }
			public string MaxSpeed { get; internal set; }
			public string Width { get; internal set; }
			/// <summary>
			/// Produces "name speed (width)" with "Unknown" for an empty name, for example "CPU X
			/// 2400MHz (64-bit)"; empty speed or width parts are left out.
			/// </summary>
			public override string ToString() {
				StringBuilder sb = new StringBuilder();
				if (string.IsNullOrEmpty(this.Name))
					sb.Append("Unknown");
				else
					sb.Append(this.Name);
				if (!string.IsNullOrEmpty(this.MaxSpeed)) {
					sb.Append(" ");
					sb.Append(this.MaxSpeed);
				}
				if (!string.IsNullOrEmpty(this.Width)) {
					sb.Append(" (");
					sb.Append(this.Width);
					sb.Append(")");
				}
				return sb.ToString();
			}
		}
		public struct LogicalDisk {
			public string ID { get; internal set; }
			public string Caption { get; internal set; }
			public string FileSystem { get; internal set; }
			public bool? IsCompressed { get; internal set; }
			public long? Capacity { get; internal set; }
			public long? FreeSpace { get; internal set; }
			/// <summary>
			/// For ID "C:", caption "Local Fixed Disk", both sizes, "NTFS" and a compression flag
			/// this gives "C: [Local Fixed Disk] (&lt;free&gt; of &lt;capacity&gt; free, NTFS,
			/// False)", with sizes formatted by SizeInBytesToString. The parenthesized part is
			/// omitted when all four of its values are null or empty.
			/// </summary>
			public override string ToString() {
				StringBuilder sb = new StringBuilder();
				sb.Append(this.ID);
				if (!string.IsNullOrEmpty(this.Caption)) {
					sb.Append(" [");
					sb.Append(this.Caption);
					sb.Append("]");
				}
				if (this.FreeSpace != null || this.Capacity != null || !string.IsNullOrEmpty(this.FileSystem) || this.IsCompressed != null) {
					sb.Append(" (");
					// Set after any size or the file system, so every later item is preceded by ",
					// "; only a capacity and a file system give "(<capacity>, NTFS)".
					bool commaNeeded = false;
					if (this.FreeSpace != null)
						sb.Append(StringUtilities.SizeInBytesToString(this.FreeSpace.Value));
					if (this.Capacity != null) {
						if (this.FreeSpace != null)
							sb.Append(" of ");
						sb.Append(StringUtilities.SizeInBytesToString(this.Capacity.Value));
						commaNeeded = true;
					}
					if (this.FreeSpace != null) {
						sb.Append(" free");
						commaNeeded = true;
					}
					if (!string.IsNullOrEmpty(this.FileSystem)) {
						if (commaNeeded)
							sb.Append(", ");
						sb.Append(this.FileSystem);
						commaNeeded = true;
					}
					if (this.IsCompressed != null) {
						if (commaNeeded)
							sb.Append(", ");
						// Appended as the bool's text, "True" or "False".
						sb.Append(this.IsCompressed.Value);
					}
					sb.Append(")");
				}
				return sb.ToString();
			}
		}
	}
}
