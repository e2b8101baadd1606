using RENVATRA.Documents;
using System;

namespace LANROTOR.Data.Formats
{
	/// <summary>
	/// Base class of the content formats.
	/// </summary>
	public abstract class ContentFormatBase : IContentFormat
	{
		/// <summary>
		/// The internal name alone decides equality and the hash code, so two instances with the
		/// same name count as one format.
		/// </summary>
		string internalName;

		/// <summary>
		/// Gets the name shown to the user.
		/// </summary>
		public abstract string DisplayName { get; }

		/// <summary>
		/// Gets whether the format contains images.
		/// </summary>
		public abstract bool HasImages { get; }

		/// <summary>
		/// Gets whether the format has visual content.
		/// </summary>
		public abstract bool HasVisualContent { get; }

		/// <summary>
		/// Gets whether the format supports stanzas.
		/// </summary>
		public abstract bool SupportsStanzas { get; }

		/// <summary>
		/// Converts the content to Xdml.
		/// </summary>
		/// <param name="content">The content.</param>
		/// <param name="properties">The formatting properties.</param>
		/// <returns>The Xdml.</returns>
		public abstract string ToXdml(byte[] content, FormattingProperties properties);

		/// <summary>
		/// Appends the content to the package.
		/// </summary>
		/// <param name="package">The package.</param>
		/// <param name="content">The content.</param>
		/// <param name="properties">The formatting properties.</param>
		public abstract void AppendToXdmlPackage(XdmlPackage package, byte[] content, FormattingProperties properties);

		/// <summary>
		/// Reads the content object from bytes.
		/// </summary>
		/// <param name="bytes">The bytes.</param>
		/// <returns>The content object.</returns>
		protected abstract object ReadInternal(byte[] bytes);

		/// <summary>
		/// Writes the content object to bytes.
		/// </summary>
		/// <param name="obj">The content object.</param>
		/// <returns>The bytes.</returns>
		protected abstract byte[] WriteInternal(object obj);

		/// <summary>
		/// Initializes a new instance of the <see cref="ContentFormatBase"/> class.
		/// </summary>
		/// <param name="internalName">Internal name of the format.</param>
		protected ContentFormatBase(string internalName)
		{
			this.internalName = internalName;
		}

		/// <summary>
		/// Gets the internal name of the format.
		/// </summary>
		public string InternalName { get { return internalName; } }

		/// <summary>
		/// Determines whether the object is the same format.
		/// </summary>
		/// <param name="obj">The object to compare.</param>
		/// <returns>True if the internal names match.</returns>
		public override bool Equals(object obj)
		{
			if (obj is ContentFormatBase)
			{
				ContentFormatBase format = (ContentFormatBase)obj;
				// The display name is ignored; only formats with the same internal name are equal.
				return internalName.Equals(format.internalName);
			}
			return false;
		}

		/// <summary>
		/// Gets the hash code of the internal name.
		/// </summary>
		/// <returns>The hash code.</returns>
		public override int GetHashCode()
		{
			// Matches Equals, so formats can be keys in hashed collections; a null internal name
			// would make this throw.
			return internalName.GetHashCode();
		}

		/// <summary>
		/// Returns the display name.
		/// </summary>
		/// <returns>The display name.</returns>
		public override string ToString()
		{
			return DisplayName;
		}

		/// <summary>
		/// Converts the format to its internal name.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <returns>The internal name.</returns>
		public static implicit operator string(ContentFormatBase format)
		{
			// A null format makes this conversion throw.
			return format.InternalName;
		}

		/// <summary>
		/// Finds the format with the internal name.
		/// </summary>
		/// <param name="internalName">The internal name.</param>
		/// <returns>The format, or the invalid format if none matches.</returns>
		public static implicit operator ContentFormatBase(string internalName)
		{
			// A string with no match, including null, gives ContentFormats.Invalid instead of
			// null, so callers can test it like any other format.
			IContentFormat[] formats = ContentFormats.GetFormats();
			for (int i = 0; i < formats.Length; i++)
			{
				if (formats[i].InternalName.Equals(internalName))
					return (ContentFormatBase)formats[i];
			}
			return ContentFormats.Invalid;
		}

		object IContentFormat.Read(byte[] bytes)
		{
			return ReadInternal(bytes);
		}

		byte[] IContentFormat.Write(object obj)
		{
			return WriteInternal(obj);
		}
	}
}
