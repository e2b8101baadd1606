/*
 * Shows a module record as a tree node, bolding categories. The node listens to the record's field
 * changes and refreshes its caption whenever the "name" field changes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using RENVATRA.Data;
using RENVATRA.Controls;
using LANROTOR.Controls;
using LANROTOR.Data;

namespace LANROTOR.Controls
{
	public class RecordTreeNode : TreeNode
	{
		public RecordTreeNode(IModuleRecord record)
			: base(record)
		{
			this.record = record;
			this.record.AfterFieldChanged += new RecordFieldChangedEventHandler(record_AfterFieldChanged);

			if (record is Category)
				FontWeight = FontWeights.Bold;
		}

		private void record_AfterFieldChanged(object sender, RecordFieldChangedEventArgs e)
		{
			// The caption comes from record.ToString(), so it follows whatever that method shows
			// for the new name.
			if (e.Field.Equals("name"))
			{
				Text = record.ToString();
			}
		}

		private IModuleRecord record;
	}
}
