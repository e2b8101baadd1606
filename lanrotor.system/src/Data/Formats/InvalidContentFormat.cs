/*
 * Implements a placeholder content format that supports no features and cannot render, while still
 * letting raw bytes pass through the read and write paths.
 */
using System;
using RENVATRA;
using RENVATRA.Documents;
namespace LANROTOR.Data.Formats
{
	public sealed class InvalidContentFormat : ContentFormatBase
	{
		internal InvalidContentFormat()
			: base("")
		{
		}
		public override string DisplayName
		{
			get { return "None"; }
		}
		public override bool HasImages
		{
			get { return false; }
		}
		public override bool HasVisualContent
		{
			get { return false; }
		}
		public override bool SupportsStanzas
		{
			get { return false; }
		}

		/// <summary>
		/// Both rendering paths throw NotSupportedException, so callers must check the format
		/// before rendering.
		/// </summary>
		public override string ToXdml(byte[] content, FormattingProperties properties)
		{
			throw new NotSupportedException();
		}
		public override void AppendToXdmlPackage(XdmlPackage package, byte[] content, FormattingProperties properties)
		{
			throw new NotSupportedException();
		}
		/// <summary>
		/// The 'as' cast yields null for any object that is not a byte array, and ReadInternal
		/// hands the bytes back unchanged.
		/// </summary>
		protected override byte[] WriteInternal(object obj)
		{
			return obj as byte[];
		}
		protected override object ReadInternal(byte[] bytes)
		{
			return bytes;
		}
	}
}
