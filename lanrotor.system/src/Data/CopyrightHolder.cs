using System;
using System.Text;
using System.Windows.Controls;
using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.Data;
using RENVATRA.Xml;
using LANROTOR.Data;
using LANROTOR.Controls;

namespace LANROTOR.Data
{
	public sealed class CopyrightHolder : ModuleRecordBase<CopyrightHolder, CopyrightHolders>
	{
		#region public static vars

		public static CopyrightHolder Empty;
		public static CopyrightHolder PublicDomain;
		
		#endregion
		
		#region private static vars
		
		/// <summary>
		/// Field layout returned by schema. The third argument on most string fields is a length;
		/// contacts is given none.
		/// </summary>
		static RecordFieldSchema[] _schema = new[]
		{
			new RecordFieldSchema("id", typeof(Guid), true, false),

			new RecordFieldSchema("created3", typeof(long)),
			new RecordFieldSchema("createdBy", typeof(string), 50),

			new RecordFieldSchema("modified3", typeof(long)),
			new RecordFieldSchema("modifiedBy", typeof(string), 50),

			new RecordFieldSchema("position", typeof(int)),
			new RecordFieldSchema("name", typeof(string), 150),

			new RecordFieldSchema("contacts", typeof(string))
		};

		#endregion

		protected override RecordFieldSchema[] schema
		{
			get { return _schema; }
		}
		
		/// <summary>
		/// After base initialization, contacts is seeded with Contact.Default, so a new holder
		/// never starts with an empty contact list.
		/// </summary>
		protected override void OnInstantiateNew()
		{
			base.OnInstantiateNew();
			contacts = new ContactCollection();
			contacts.Add(Contact.Default);
		}
		
		#region public methods

		public ContactCollection contacts
		{
			get { return (ContactCollection)this["contacts"]; }
			set { this["contacts"] = value; }
		}

		/// <summary>
		/// Trim runs first, so null input throws. An Exception is returned only when the trimmed
		/// text is empty. Otherwise the digits are collected and written to the log, and null is
		/// returned whatever they are; for example, " (1) 2-3 " logs "123" and returns null.
		/// </summary>
		public static Exception AssertPhoneIsValid(string temp)
		{
			temp = temp.Trim();
			
			if (temp.Length == 0)
				return new Exception("The phone number cannot be empty");
				
			var sb = new StringBuilder(temp.Length);
				
			for (int i = 0; i < temp.Length; i++)
			{
				if (Char.IsNumber(temp, i))
					sb.Append(temp[i]);
			}
			
			AppUtilities.AppLog.WriteLine(sb.ToString());
			
			return null;
		}

		public static Exception AssertEmailIsValid(string temp)
		{
			temp = temp.Trim();
			
			int index = temp.IndexOf('@');
			if (index == -1)
				return new Exception("The email address is invalid.\nAn '@' is excepted.");
			
			temp = temp.Substring(index);
			
			index = temp.IndexOf('.');
			if (index == -1)
				return new Exception("The email address is invalid.\nAn extension (eg '.org') is expected.");
				
			return null;
		}
		#endregion

		/// <summary>
		/// The base conversion runs first, then the stored contacts text is turned back into a
		/// ContactCollection; every other field passes through unchanged.
		/// </summary>
		protected override object PreLoadField(string field, object value)
		{
			value = base.PreLoadField(field, value);
			
			switch (field)
			{
				case "contacts":
					return ContactCollection.PreLoad(value as string);
			}
			
			return value;
		}

		/// <summary>
		/// Mirrors PreLoadField: after the base conversion, the ContactCollection is turned into
		/// its stored form.
		/// </summary>
		protected override object PreSaveField(string field, object value)
		{
			value = base.PreSaveField(field, value);
			
			switch (field)
			{
				case "contacts":
					return ContactCollection.PreSave(value as ContactCollection);
			}
			
			return value;
		}
		
		/// <summary>
		/// Any change to contacts forces a reindex; other fields defer to the base rule.
		/// </summary>
		protected override bool FieldChangeRequiresReindex(string fieldName)
		{
			switch (fieldName)
			{
				case "contacts":
					return true;
			}
			return base.FieldChangeRequiresReindex(fieldName);
		}
	}
}
