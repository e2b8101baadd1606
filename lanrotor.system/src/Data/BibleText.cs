using System;
using System.Collections.Generic;
using System.Data;
using RENVATRA.Data;

namespace LANROTOR.Data
{
	/// <summary>
	/// The text of a Bible: one BML string per verse, keyed by verse number (see Pericope), with
	/// the markup that opens before the verse (pre-context) and closes after it (post-context).
	/// </summary>
	public sealed class BibleText : ModuleDictionaryBase<int, string>
	{
		private static RecordFieldSchema[] schema = new RecordFieldSchema[]
		{
			new RecordFieldSchema("verseNumber", typeof(int), true, false),
			new RecordFieldSchema("bml", typeof(string)),
			new RecordFieldSchema("preContext", typeof(string)),
			new RecordFieldSchema("postContext", typeof(string))
		};

		/// <summary>
		/// Context edits wait here until Save, like the verse text itself.
		/// </summary>
		private readonly Dictionary<int, string[]> unsavedContexts = new Dictionary<int, string[]>();
		private readonly Bible bible;

		public BibleText(Bible bible)
			: base(bible, schema, "BibleText", "verseNumber", "bml")
		{
			this.bible = bible;
			WaitsForSave = true;
		}

		public override bool HasChanges
		{
			get { return base.HasChanges || unsavedContexts.Count > 0; }
		}

		/// <summary>
		/// The markup opened before the verse; "" when there is none.
		/// </summary>
		public string GetPreContext(int verse)
		{
			return GetContext(verse, 0, "preContext");
		}

		/// <summary>
		/// The markup closed after the verse; "" when there is none.
		/// </summary>
		public string GetPostContext(int verse)
		{
			return GetContext(verse, 1, "postContext");
		}

		/// <summary>
		/// The BML of the verses from low through high, in verse order; verses that are not stored
		/// are skipped.
		/// </summary>
		public List<string> GetRangeOfValues(int low, int high)
		{
			List<string> result = new List<string>();
			IDataReader reader = null;
			IDbCommand command = null;
			try
			{
				bible.Connection.AssertOpen();
				command = bible.Connection.CreateCommand();
				command.CommandText = "SELECT [bml] FROM [" + TableName + "] WHERE [verseNumber] BETWEEN @low AND @high ORDER BY [verseNumber] ASC";
				AddParameter(command, "@low", low);
				AddParameter(command, "@high", high);
				reader = command.ExecuteReader();
				while (reader.Read())
				{
					result.Add(reader.GetValue(0) as string ?? "");
				}
			}
			finally
			{
				if (reader != null) reader.Close();
				if (command != null) command.Dispose();
			}
			return result;
		}

		/// <summary>
		/// Sets a verse's text and its context; all three are written on Save.
		/// </summary>
		public void SetValue(int verse, string bml, string preContext, string postContext)
		{
			SetValue(verse, bml);
			unsavedContexts[verse] = new string[] { preContext ?? "", postContext ?? "" };
		}

		public override void Save(RENVATRA.Controls.IProgress e)
		{
			base.Save(e);
			if (IsReadOnly)
				return;
			foreach (KeyValuePair<int, string[]> context in unsavedContexts)
			{
				Dictionary<string, object> parameters = new Dictionary<string, object>();
				parameters.Add("@verse", context.Key);
				parameters.Add("@pre", context.Value[0]);
				parameters.Add("@post", context.Value[1]);
				ExecuteScalar("UPDATE [" + TableName + "] SET [preContext]=@pre, [postContext]=@post WHERE [verseNumber]=@verse", parameters);
			}
			unsavedContexts.Clear();
		}

		public override void Revert()
		{
			base.Revert();
			unsavedContexts.Clear();
		}

		private string GetContext(int verse, int which, string field)
		{
			string[] unsaved;
			if (unsavedContexts.TryGetValue(verse, out unsaved))
				return unsaved[which];
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters.Add("@verse", verse);
			object result = ExecuteScalar("SELECT [" + field + "] FROM [" + TableName + "] WHERE [verseNumber]=@verse", parameters);
			return result as string ?? "";
		}

		private static void AddParameter(IDbCommand command, string name, object value)
		{
			IDbDataParameter parameter = command.CreateParameter();
			parameter.ParameterName = name;
			parameter.Value = value;
			command.Parameters.Add(parameter);
		}

		protected override string PreLoadValue(object value)
		{
			return value as string;
		}
	}
}
