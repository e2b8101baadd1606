/*
 * Stores seven styles, one for each Style.Name from Normal to Author, and builds the two
 * Acknowledgments styles from them on request. Readers get a clone stamped with index and name.
 * Edits therefore reach the collection only when the style is assigned back, which raises
 * StyleChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Collections;

namespace LANROTOR.Legacy
{
	public sealed class StyleCollection : IEnumerable
	{
		#region Fields (3)

		private Style[] styles;

		/// <summary>
		/// This covers Style.Name values 0 to 6; Acknowledgments and AcknowledgmentsCaption lie
		/// beyond it and are never stored.
		/// </summary>
		public readonly static int Count = 7;

		private StyleChangedHandler h;

		#endregion Fields

		#region Constructors (1)

		public StyleCollection()
		{
			styles = new Style[Count];

			for (int i = 0; i < Count; ++i)
			{
				styles[i] = new Style();
			}
		}

		#endregion Constructors

		#region Events (1)

		public event StyleChangedHandler StyleChanged
		{
			// Subscribing and unsubscribing lock on this instance.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this.h += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this.h -= value;
			}
		}

		#endregion Events

		#region Indexers (2)

		public Style this[int index]
		{
			get
			{
				// An out-of-range index gives null, and that includes the two derived names passed
				// as the numbers 7 and 8.
				if (index < 0 || index >= Count)
				{
					return null;
				}

				Style style = styles[index].Clone();
				style.index = index;
				style.name = (Style.Name)index;

				return style;
			}
			set
			{
				// Stores the given object itself, not a copy, and stamps only its name. The index
				// must be 0 to Count - 1, or the array access throws.
				value.name = (Style.Name)index;
				styles[index] = value;

				if (h != null)
				{
					// Subscribers are called with no arguments after every store.
					h();
				}
			}
		}

		public Style this[Style.Name index]
		{
			get
			{
				if (index == Style.Name.Acknowledgments)
				{
					return GetAcknowledgmentsStyle();
				}
				else if (index == Style.Name.AcknowledgmentsCaption)
				{
					return GetAcknowledgmentsCaptionStyle();
				}
				
				return this[(int)index];
			}
			set
			{
				if (index == Style.Name.Acknowledgments || index == Style.Name.AcknowledgmentsCaption)
				{
					// Assigning a derived style is silently ignored.
					return;
				}
				this[(int)index] = value;
			}
		}

		System.Collections.IEnumerator IEnumerable.GetEnumerator()
		{
			// Enumerates the stored objects directly, without cloning them or stamping index and
			// name.
			return styles.GetEnumerator();
		}

		#endregion Indexers

		#region Methods (3)

		public StyleCollection Clone()
		{
			StyleCollection result = new StyleCollection();
			for (int i = 0; i < Count; i++)
			{
				// this[i] already returns a clone and Clone copies it again, but fonts stay shared
				// with the source because both copies are shallow.
				result[i] = this[i].Clone();
			}
			return result;
		}

		public override bool Equals(object obj)
		{
			StyleCollection another = (obj as StyleCollection);
			if (another == null)
			{
				return false;
			}

			for (int i = 0; i < styles.Length; i++)
			{
				if (!Object.Equals(this[i], another[i]))
				{
					return false;
				}
			}

			return true;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		// Public Methods (4) 

		public Style GetAcknowledgmentsCaptionStyle()
		{
			Style style = this[Style.Name.Caption].Clone();
			float sizeRatio = style.Font.Size / this[Style.Name.Normal].Font.Size;
			style.Font = new Font(this[Style.Name.Copyright].Font.FontFamily,
				this[Style.Name.Copyright].Font.Size * sizeRatio, style.Font.Style);
			return style;
		}

		public Style GetAcknowledgmentsStyle()
		{
			Style style = this[Style.Name.Normal].Clone();
			style.Font = new Font(this[Style.Name.Copyright].Font.FontFamily,
			this[Style.Name.Copyright].Font.Size, style.Font.Style);
			return style;
		}

		#endregion Methods
	}
}
