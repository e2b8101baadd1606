/*
 * Shared legacy enumerations, a slide style interface and a parameterless style-change delegate,
 * with no logic of their own.
 */
using System;

namespace LANROTOR.Legacy {
	public enum Field {
		Melody,
		Setting,
	}

	public interface ISlideStyle {
		string FontFamily { get; set; }
		float FontSize { get; set; }
		System.Drawing.FontStyle FontStyle { get; set; }
		System.Drawing.Color Color { get; set; }
		System.Drawing.ContentAlignment Align { get; set; }
		RENVATRA.Documents.LetterCase LetterCase { get; set; }
		float TagWidth { get; }
		System.Drawing.Font GetFont();
	}

	// DO NOT REMOVE VALUES FROM THIS.
	public enum LectionaryFieldObselete {
		Gospel,
		Epistle,
		Old_Testament,
		Collect,
		Psalm,
		Proper_Preface,
		Gradual,
		Verse,
		Introit,
		All_Readings,
		None,
	}

	public enum ModuleType {
		Hymnals,
		Lectionaries,
		Bibles,
	}

	public enum StyleAlign {
		Left,
		Center,
		Right,
	}

	public delegate void StyleChangedHandler();

	public enum SubcaptionType {
		None,
		Content,
		Times,
		Scripture,
		Custom,
	}

	/// <summary>
	/// Default is -1, which has every bit set, so OR-ing it with any other member still gives
	/// Default.
	/// </summary>
	[Flags]
	public enum SubcaptionType2 {
		/// <summary>
		/// Different than None. (None = 0).  This indicates that the item should do what it
		/// considers a reasonable default.
		/// </summary>
		Default		= -1,
		None		= 0x0000,
		PageNumber	= 0x0001,
		/// <summary>
		/// Each member shifts the previous bit left by one, giving 0x2, 0x4, 0x8 and 0x10.
		/// </summary>
		Stanzas		= PageNumber << 1,
		Reference	= Stanzas << 1,
		Times		= Reference << 1,
		Custom		= Times << 1,
	}

	public enum TextMusic {
		TitleOnly,
		TextOnly,
		MelodyPreferred,
		MelodyOnly,
		SettingPreferred,
		SettingOnly,
		Indeterminate,
		Null,
	}
}
