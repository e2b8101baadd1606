using System;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Text;

namespace RENVATRA.Data
{
	/// <summary>
	/// Turns field values into the plain text that exported parts and unparsed XML properties
	/// hold, and reads them back; TryParsingToType reads what ToUnparsedText writes.
	/// </summary>
	public static class Extensions
	{
		#region Unparsed Text

		/// <summary>
		/// Null and DBNull give "", bytes give base 64, dates the round-trip form, and numbers are
		/// written in the invariant culture.
		/// </summary>
		public static string ToUnparsedText(this object value)
		{
			if (value == null || value is DBNull)
				return "";
			if (value is string)
				return (string)value;
			if (value is byte[])
				return Convert.ToBase64String((byte[])value);
			if (value is Guid)
				return ((Guid)value).ToString();
			if (value is DateTime)
				return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
			if (value is bool)
				return ((bool)value) ? "True" : "False";
			if (value is IXmlObject)
				return XmlObjectSerializer.WriteObject((IXmlObject)value);
			var formattable = value as IFormattable;
			if (formattable != null)
				return formattable.ToString(null, CultureInfo.InvariantCulture);
			return value.ToString();
		}

		/// <summary>
		/// Returns false, with a null value, when the text does not read as the type. An Autonumber
		/// field reads as an int.
		/// </summary>
		public static bool TryParsingToType(this string text, Type type, out object value)
		{
			value = null;
			if (text == null || type == null)
				return false;

			Type underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
			{
				if (text.Length == 0)
					return true;
				type = underlying;
			}

			try
			{
				if (type == typeof(string) || type == typeof(object))
					value = text;
				else if (type == typeof(byte[]))
					value = Convert.FromBase64String(text);
				else if (type == typeof(Guid))
					value = new Guid(text);
				else if (type == typeof(bool))
					value = bool.Parse(text);
				else if (type == typeof(DateTime))
					value = DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				else if (type == typeof(Autonumber))
					value = int.Parse(text, CultureInfo.InvariantCulture);
				else if (type.IsEnum)
					value = Enum.Parse(type, text);
				else if (typeof(IConvertible).IsAssignableFrom(type))
					value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
				else
					return false;
				return true;
			}
			catch (FormatException) { }
			catch (OverflowException) { }
			catch (ArgumentException) { }
			catch (InvalidCastException) { }
			value = null;
			return false;
		}

		#endregion

		#region Packages

		/// <summary>
		/// Creates the part at the given absolute path ("/folder/name.ext") and writes the content
		/// into it as UTF-8 text; a byte array is written as it is.
		/// </summary>
		public static PackagePart CreatePart(this Package package, string path, object content, string contentType)
		{
			return CreatePart(package, path, content, contentType, CompressionOption.Normal);
		}

		public static PackagePart CreatePart(this Package package, string path, object content, string contentType, CompressionOption compression)
		{
			Uri uri = PackUriHelper.CreatePartUri(new Uri(path, UriKind.Relative));
			PackagePart part = package.CreatePart(uri, contentType, compression);
			byte[] bytes = content as byte[] ?? Encoding.UTF8.GetBytes(content.ToUnparsedText());
			using (Stream stream = part.GetStream(FileMode.Create, FileAccess.Write))
			{
				stream.Write(bytes, 0, bytes.Length);
			}
			return part;
		}

		public static string ReadAllText(this PackagePart part)
		{
			using (Stream stream = part.GetStream(FileMode.Open, FileAccess.Read))
			using (var reader = new StreamReader(stream, Encoding.UTF8, true))
			{
				return reader.ReadToEnd();
			}
		}

		#endregion
	}
}
