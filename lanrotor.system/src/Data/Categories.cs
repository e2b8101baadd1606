using System;
using System.Collections.Generic;
using RENVATRA.Data;

namespace LANROTOR.Data
{
	/// <summary>
	/// The categories of a module. Each category names the table (recordset) it groups and may
	/// have a parent category; Find returns Category.Empty for an unknown id.
	/// </summary>
	public sealed class Categories : ModuleRecordsetBase<Category, Categories>
	{
		public Categories(ModuleBase module)
			: base(module, new string[] { "position", "table", "categoryID", "name" })
		{
		}

		protected override Category[] GetDefaults()
		{
			return new Category[]
			{
				Category.Empty,
				Category.HolidaySeasonal,
				Category.HolidayFestival,
				Category.HolidayOccasion,
				Category.HolidaySecular
			};
		}

		/// <summary>
		/// Returns the stored categories of one table, in the recordset's order; the match on the
		/// table name is case-insensitive.
		/// </summary>
		public IList<Category> GetCategories(string tableName)
		{
			if (!IsOpen)
				Open();

			List<Category> result = new List<Category>();
			foreach (Category category in this)
			{
				if (string.Equals(category.tableName, tableName, StringComparison.OrdinalIgnoreCase))
					result.Add(category);
			}
			return result;
		}
	}
}
