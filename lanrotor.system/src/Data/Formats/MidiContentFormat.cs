namespace LANROTOR.Data.Formats
{
	using System;
    using RENVATRA.Documents;

	/// <summary>
	/// Midi Content Format.
	/// </summary>
	public sealed class MidiContentFormat : ContentFormatBase
	{
		/// <summary>
		/// Internal so instances come only from within this assembly; "midi" is the key passed to
		/// the base format.
		/// </summary>
		internal MidiContentFormat()
			: base("midi")
		{
		}
		/// <summary>
		/// Gets a display name for this content format.
		/// </summary>
		/// <value>A display name for this format.</value>
		public override string DisplayName
		{
			get
			{
				return "Midi";
			}
		}

        /// <summary>
        /// Gets a value indicating whether this instance has images.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has images; otherwise, <c>false</c>.
        /// </value>
        public override bool HasImages
        {
            // MIDI content is raw audio data, so it reports no images, no visual content and no
            // stanzas.
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has visual content.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has visual content; otherwise, <c>false</c>.
        /// </value>
        public override bool HasVisualContent
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has stanzas.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has stanzas; otherwise, <c>false</c>.
        /// </value>
        public override bool SupportsStanzas
        {
            get { return false; }
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="properties">The properties.</param>
        /// <returns>nothing</returns>
        /// <exception cref="System.NotSupportedException">Not supported</exception>
        public override string ToXdml(byte[] content, FormattingProperties properties)
		{
			// Callers must check HasVisualContent before asking for an Xdml rendering; this format
			// throws here and in AppendToXdmlPackage.
			throw new NotSupportedException();
		}

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <param name="content">The content.</param>
        /// <param name="properties">The properties.</param>
        /// <exception cref="System.NotSupportedException">Not supported</exception>
        public override void AppendToXdmlPackage(XdmlPackage package, byte[] content, FormattingProperties properties)
		{
			throw new NotSupportedException();
		}

        /// <summary>
        /// Converts the specified object into a byte array.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>a byte array of the content</returns>
        protected override byte[] WriteInternal(object obj)
        {
            // Any object that is not a byte array is written as null.
            return obj as byte[];
        }

		/// <summary>
		/// Converts the specified byte array into an object.
		/// </summary>
		/// <param name="bytes">The byte array.</param>
		/// <returns>An object representing the content.</returns>
		protected override object ReadInternal(byte[] bytes)
		{
			// The bytes are returned as the content object itself, so reading and writing pass the
			// same array through.
			return bytes;
		}
	}
}
