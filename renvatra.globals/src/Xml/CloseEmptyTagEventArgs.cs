#region Using
using System;
using System.Drawing.Design;
using RENVATRA;
using RENVATRA.Xml;
#endregion

namespace RENVATRA.Xml
{
	/// <summary>
	/// Event arguments used for the CloseEmptyTag event.
	/// </summary>
	public sealed class CloseEmptyTagEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CloseEmptyTagEventArgs"/> class, setting the <see cref="Tag"/>
		/// property to a given value.
		/// </summary>
		/// <param name="tag">The <see cref="Tag"/> property value.</param>
		public CloseEmptyTagEventArgs(XmlTag tag) : this(tag, false) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="CloseEmptyTagEventArgs"/> class, setting the <see cref="Tag"/>
		/// and the <see cref="RemoveEmptyTag"/> properties to a given value.
		/// </summary>
		/// <param name="tag">The <see cref="Tag"/> property value.</param>
		/// <param name="removeEmptyTag">The <see cref="RemoveEmptyTag"/> value.</param>
		public CloseEmptyTagEventArgs(XmlTag tag, bool removeEmptyTag)
		{
			// The single-argument constructor leaves RemoveEmptyTag false. Tag is fixed here,
			// while RemoveEmptyTag stays writable so handlers can change it before the event
			// returns.
			this.Tag = tag; this.RemoveEmptyTag = removeEmptyTag;
		}

		/// <summary>
		/// Gets the tag to close.
		/// </summary>
		/// <value>The closing tag.</value>
		public XmlTag Tag { get; private set; }
		/// <summary>
		/// Gets or sets whether the tag should be removed.
		/// </summary>
		/// <value><see langword="true"/> if the tag should be removed; otherwise, <see langword="false"/>.</value>
		public bool RemoveEmptyTag { get; set; }
	}
}
