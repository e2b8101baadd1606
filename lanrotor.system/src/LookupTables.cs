/*
 * Holds nineteen internal static string-to-integer dictionaries on a class in the global
 * namespace. Because they are static, every caller in the assembly shares the same nineteen
 * instances.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.Data;
using RENVATRA.Documents;
using LANROTOR;
using LANROTOR.Data;
internal class LookupTables
{
	/// <summary>
	/// None of these fields has an initializer, so each one holds null until it is assigned, and
	/// indexing or calling TryGetValue on an unassigned table throws NullReferenceException.
	/// </summary>
	internal static Dictionary<string, int> Table01;
	internal static Dictionary<string, int> Table02;
	internal static Dictionary<string, int> Table03;
	internal static Dictionary<string, int> Table04;
	internal static Dictionary<string, int> Table05;
	internal static Dictionary<string, int> Table06;
	internal static Dictionary<string, int> Table07;
	internal static Dictionary<string, int> Table08;
	internal static Dictionary<string, int> Table09;
	internal static Dictionary<string, int> Table10;
	internal static Dictionary<string, int> Table11;
	internal static Dictionary<string, int> Table12;
	internal static Dictionary<string, int> Table13;
	internal static Dictionary<string, int> Table14;
	internal static Dictionary<string, int> Table15;
	internal static Dictionary<string, int> Table16;
	internal static Dictionary<string, int> Table17;
	internal static Dictionary<string, int> Table18;
	internal static Dictionary<string, int> Table19;
}
