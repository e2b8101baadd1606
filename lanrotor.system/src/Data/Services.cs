/*
 * Recordset of Service records ordered by date, newest first, and optionally filtered by a
 * category id in the SQL WHERE clause. The Select methods scan the loaded records by location and
 * date; a null location matches services whose location id is Guid.Empty. ToNodes2 groups the
 * loaded services into a year and month tree sorted in ascending order.
 */
using System;
using System.Collections.Generic;
using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.Data;
using RENVATRA.Xml;
using LANROTOR.Data.Packages;

namespace LANROTOR.Data
{
	public sealed class Services: LiturgyRecordsetBase<ServiceElement, Service, Services, ServiceElementCollection, ModuleBase>
	{
		Category whereCategory;
		
		public Services(ModuleBase user)
			: this(user, Guid.Empty)
		{
		}
		
		/// <summary>
		/// The date ordering replaces the position ordering set by the base constructor. The
		/// category id given here only sets WhereClause; WhereCategory stays null until it is
		/// assigned.
		/// </summary>
		public Services(ModuleBase user, Guid whereCategoryID)
			: base(user, new string[] { "name", "date", "lastOpened", "locationID", "holidayID", "potentialTimes", "serviceTimes", "metadata" })
		{
			this.OrderBy = " ORDER BY [date] DESC";
			this.WhereClause = whereCategoryID.Equals(Guid.Empty) ? "" :
				" WHERE [whereCategoryID]=" + DataUtilities.FormatSQLValue(whereCategoryID);
		}
		
		/// <summary>
		/// Assigning null clears the filter, and any other category filters on its id. Assigning
		/// the same instance again does nothing.
		/// </summary>
		public Category WhereCategory
		{
			get { return whereCategory; }
			set
			{
				if (whereCategory != value)
				{
					whereCategory = value;
					if (value == null)
						this.WhereClause = "";
					else
						this.WhereClause = " WHERE [whereCategoryID]=" +
							DataUtilities.FormatSQLValue(value.id);
				}
			}
		}
		
		public override ImportPriority ImportPriority
		{
			get
			{
				return ImportPriority.Late;
			}
		}
		
		/// <summary>
		/// Matches on the calendar day only, ignoring the time of day.
		/// </summary>
		public List<Service> Select(Location location, DateTime date)
		{
			var results = new List<Service>();
			
			Guid id = location == null ? Guid.Empty : location.id;
			for (int i = 0; i < Count; i++)
			{
				var service = this[i];
				if (service.LocationID.Equals(id))
				{
					if (service.Date.Date.Equals(date.Date))
						results.Add(service);
				}
			}
			return results;
		}
		
		public List<Service> Select(Location location, int month, int year)
		{
			var results = new List<Service>();
			
			Guid id = location == null ? Guid.Empty : location.id;
			for (int i = 0; i < Count; i++)
			{
				var service = this[i];
				var date = service.Date;
				if (service.LocationID.Equals(id) &&
					date.Year.Equals(year) && date.Month.Equals(month))
				{
					results.Add(service);
				}
			}
			return results;
		}
		
		/// <summary>
		/// Compares against midnight of the given date, so a 09:00 service on that day is included
		/// even when date is 15:00.
		/// </summary>
		public List<Service> SelectAfter(Location location, DateTime date)
		{
			var results = new List<Service>();
			
			Guid locationID = location == null ? Guid.Empty : location.id;
			for (int i = 0; i < Count; i++)
			{
				var service = this[i];
				if (service.LocationID.Equals(locationID))
				{
					if (DateTime.Compare(service.Date, date.Date) >= 0)
						results.Add(service);
				}
			}
			return results;
		}
		
		#region organized

		/// <summary>
		/// Used with List.Find, where a missing entry comes back as a default struct with a null
		/// Node, which marks it as not found yet.
		/// </summary>
		struct YearNode
		{
			public int Year;
			public ITreeNode Node;
			public List<MonthNode> MonthNodes;
		}

		struct MonthNode
		{
			public int Month;
			public ITreeNode Node;
		}

		public ITreeNodeCollection ToNodes2()
		{
			if (!IsOpen)
				Open();

			ITreeNodeCollection nodes = new TreeNodeCollection();

			List<YearNode> years = new List<YearNode>();

			for (int i = 0; i < Count; i++)
			{
				var service = this[i];

				int year = service.Date.Year;
				int month = service.Date.Month;

				// yn is a copy, but MonthNodes is a shared list reference, so months added below
				// reach the stored entry.
				YearNode yn = years.Find(_yn => _yn.Year == year);
				if (yn.Node == null)
				{
					yn.Year = year;
					yn.Node = new TreeNode(year.ToString());
					yn.MonthNodes = new List<MonthNode>();

					years.Add(yn);
				}

				List<MonthNode> mns = yn.MonthNodes;

				MonthNode mn = mns.Find(_mn => _mn.Month == month);
				if (mn.Node == null)
				{
					mn.Month = month;
					// The month label uses the current culture's full month name.
					mn.Node = new TreeNode(service.Date.ToString("MMMM"));

					mns.Add(mn);
				}

				// Each service node shows month/day and name and carries the service in Tag;
				// within a month, services keep recordset order.
				ITreeNode n = new TreeNode();
				n.Text = service.Date.ToString("MM/d") + " " + service.Name;
				n.Tag = service;

				mn.Node.Nodes.Add(n);
			}

			// Years, then months, are sorted ascending before the month nodes are attached, so the
			// tree reads oldest first although the recordset is newest first.
			years.Sort((yn1, yn2) => yn1.Year - yn2.Year);

			for(int i = 0; i < years.Count; i++)
			{
				YearNode yn = years[i];
				var mns = yn.MonthNodes;

				mns.Sort((mn1, mn2) => mn1.Month - mn2.Month);

				for (int m = 0; m < mns.Count; m++)
					yn.Node.Nodes.Add(mns[m].Node);

				nodes.Add(yn.Node);
			}

			return nodes;
		}

		#endregion
	}
}
