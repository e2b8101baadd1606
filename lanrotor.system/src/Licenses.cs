/*
 * Two small types for editing. MusicLicense is a name and number pair that raises PropertyChanged
 * when either changes. KeySignatureConverter is a TypeConverter that turns KeySignature values
 * into readable text and back. Its two switches mirror each other, major keys first and then minor
 * keys, which are the lowercase enum members shown with "(minor)". It also offers the enum's
 * values as an exclusive list of standard values, the shape a property grid drop-down uses.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Web.Services;

using RENVATRA;
using static RENVATRA.AppUtilities;
using RENVATRA.Data;
using RENVATRA.Xml;

namespace LANROTOR
{
	/// <summary>
	/// ToString gives the name, so a list of licenses shows their names; a new license starts as
	/// "New License" with a null number.
	/// </summary>
	public sealed class MusicLicense : INotifyPropertyChanged
	{
		public override string ToString()
		{
			return name;
		}
		public string Name
		{
			set
			{
				// The static String.Equals handles null on either side, and the event fires only
				// on a real change, so setting the same value twice raises it once.
				if ( !String.Equals( name, value ) )
				{
					name = value;
					OnPropertyChanged( "Name" );
				}
			}
			get { return name; }
		}
		public string Number
		{
			set
			{
				if ( !String.Equals( number, value ) )
				{
					number = value;
					OnPropertyChanged( "Number" );
				}
			}
			get { return number; }
		}
		#region INotifyPropertyChanged Members
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged( string propertyName )
		{
			// The handler is copied to a local first, so a subscriber leaving between the null
			// check and the call cannot lead to a call on null.
			PropertyChangedEventHandler handler = PropertyChanged;
			if ( handler != null )
				handler( this, new PropertyChangedEventArgs( propertyName ) );
		}
		#endregion
		private string name = "New License";
		private string number;
	}


	public sealed class KeySignatureConverter : TypeConverter
	{
		// Overrides the CanConvertTo method of TypeConverter.
		// The ITypeDescriptorContext interface provides the context for 
		// the conversion. Typically, this interface is used at design time to 
		// provide information about the design-time container.
		public override bool CanConvertTo( ITypeDescriptorContext context, Type destinationType )
		{
			if ( destinationType == typeof( string ) )
			{
				return true;
			}
			return base.CanConvertTo( context, destinationType );
		}

		// Overrides the ConvertTo method of TypeConverter.
		public override object ConvertTo( ITypeDescriptorContext context,
			CultureInfo culture, object value, Type destinationType )
		{
			// Only a KeySignature going to string is handled here, and every other pair goes to
			// the base TypeConverter; for example KeySignature.Fsharp becomes "F sharp", and
			// ConvertFrom turns "F sharp" back into Fsharp.
			if ( destinationType == typeof( string ) && value is KeySignature )
			{
				switch ( ( KeySignature )value )
				{
					case KeySignature.C:
						return "C";
					case KeySignature.G:
						return "G";
					case KeySignature.D:
						return "D";
					case KeySignature.A:
						return "A";
					case KeySignature.E:
						return "E";
					case KeySignature.B:
						return "B";
					case KeySignature.Fsharp:
						return "F sharp";
					case KeySignature.Csharp:
						return "C sharp";
					case KeySignature.F:
						return "F";
					case KeySignature.Bflat:
						return "B flat";
					case KeySignature.Eflat:
						return "E flat";
					case KeySignature.Aflat:
						return "A flat";
					case KeySignature.Dflat:
						return "D flat";
					case KeySignature.Gflat:
						return "G flat";
					case KeySignature.Cflat:
						return "C flat";
						//  Minor keys begin here
					case KeySignature.a:
						return "A (minor)";
					case KeySignature.e:
						return "E (minor)";
					case KeySignature.b:
						return "B (minor)";
					case KeySignature.fsharp:
						return "F sharp (minor)";
					case KeySignature.csharp:
						return "C sharp (minor)";
					case KeySignature.gsharp:
						return "G sharp (minor)";
					case KeySignature.dsharp:
						return "D sharp (minor)";
					case KeySignature.asharp:
						return "A sharp (minor)";
					case KeySignature.d:
						return "D (minor)";
					case KeySignature.g:
						return "G (minor)";
					case KeySignature.c:
						return "C (minor)";
					case KeySignature.f:
						return "F (minor)";
					case KeySignature.bflat:
						return "B flat (minor)";
					case KeySignature.eflat:
						return "E flat (minor)";
					case KeySignature.aflat:
						return "A flat (minor)";
					// Any member not listed above, such as KeySignature.Empty, shows as "Unknown".
					default:
						return "Unknown";
				}
			}
			return base.ConvertTo( context, culture, value, destinationType );
		}

		// Overrides the CanConvertFrom method of TypeConverter.
		// The ITypeDescriptorContext interface provides the context for the
		// conversion. Typically, this interface is used at design time to 
		// provide information about the design-time container.
		public override bool CanConvertFrom( ITypeDescriptorContext context, Type sourceType )
		{
			if ( sourceType == typeof( string ) )
			{
				return true;
			}
			return base.CanConvertFrom( context, sourceType );
		}

		// Overrides the ConvertFrom method of TypeConverter.
		public override object ConvertFrom( ITypeDescriptorContext context, CultureInfo culture, object value )
		{
			if ( value is string )
			{
				// Matching is exact and case-sensitive, so "f sharp" or "F#" is not recognised.
				switch ( ( string )value )
				{
					case "C":
						return KeySignature.C;
					case "G":
						return KeySignature.G;
					case "D":
						return KeySignature.D;
					case "A":
						return KeySignature.A;
					case "E":
						return KeySignature.E;
					case "B":
						return KeySignature.B;
					case "F sharp":
						return KeySignature.Fsharp;
					case "C sharp":
						return KeySignature.Csharp;
					case "F":
						return KeySignature.F;
					case "B flat":
						return KeySignature.Bflat;
					case "E flat":
						return KeySignature.Eflat;
					case "A flat":
						return KeySignature.Aflat;
					case "D flat":
						return KeySignature.Dflat;
					case "G flat":
						return KeySignature.Gflat;
					case "C flat":
						return KeySignature.Cflat;
						//  Minor keys begin here
					case "A (minor)":
						return KeySignature.a;
					case "E (minor)":
						return KeySignature.e;
					case "B (minor)":
						return KeySignature.b;
					case "F sharp (minor)":
						return KeySignature.fsharp;
					case "C sharp (minor)":
						return KeySignature.csharp;
					case "G sharp (minor)":
						return KeySignature.gsharp;
					case "D sharp (minor)":
						return KeySignature.dsharp;
					case "A sharp (minor)":
						return KeySignature.asharp;
					case "D (minor)":
						return KeySignature.d;
					case "G (minor)":
						return KeySignature.g;
					case "C (minor)":
						return KeySignature.c;
					case "F (minor)":
						return KeySignature.f;
					case "B flat (minor)":
						return KeySignature.bflat;
					case "E flat (minor)":
						return KeySignature.eflat;
					case "A flat (minor)":
						return KeySignature.aflat;
					// Any other text, including "Unknown", becomes KeySignature.Empty, so Empty
					// round-trips through "Unknown".
					default:
						return KeySignature.Empty;
				}
			}
			return base.ConvertFrom( context, culture, value );
		}

		public override bool GetStandardValuesSupported( ITypeDescriptorContext context )
		{
			return true;
		}

		public override TypeConverter.StandardValuesCollection GetStandardValues( ITypeDescriptorContext context )
		{
			// Enum.GetValues lists every member, Empty included, and ConvertTo then shows Empty as
			// "Unknown" in the list.
			return new StandardValuesCollection( Enum.GetValues( typeof( KeySignature ) ) );
		}

		/// <summary>
		/// Returning true limits the property to the listed values rather than free text typed by
		/// the user.
		/// </summary>
		public override bool GetStandardValuesExclusive( ITypeDescriptorContext context )
		{
			return true;
		}
	}
}
