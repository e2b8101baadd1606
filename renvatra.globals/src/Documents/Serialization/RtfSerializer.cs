using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using RENVATRA.Data;
using RENVATRA.Imaging;

namespace RENVATRA.Documents.Serialization
{
	/// <summary>
	/// Writes a flow document as RTF to the stream given to the base class. Font, colour and style
	/// indexes are taken from tables built in the document header, so the header must be written
	/// before any body text.
	/// </summary>
	public class RtfSerializer : FlowDocumentSerializerBase
	{
		public RtfSerializer( Stream stream ) : base( stream )
		{
		}

		#region Properties
		#region PageWidth
		/// <summary>
		/// Content width in twips, where one inch is 1440 twips. For example, 6.5 inches gives
		/// 9360.
		/// </summary>
		int pageWidth
		{
			get { return ( int )( this.PaperSettings.ContentWidth * Units.TwipsPerInch ); }
		}
		#endregion

		#region FontScale
		double fontScale = 1;
		public double FontScale
		{
			get { return fontScale; }
			set { fontScale = value; }
		}
		#endregion

		#region WritesDocumentInfo
		bool writesDocumentInfo = true;
		public bool WritesDocumentInfo
		{
			get { return writesDocumentInfo; }
			set { writesDocumentInfo = value; }
		}
		#endregion
		#endregion

		#region WriteDocument
		/// <summary>
		/// The tables are rebuilt on every call, so indexes from an earlier document never carry
		/// over. The header fills them before the body uses them.
		/// </summary>
		public override void WriteDocument( FlowDocument document )
		{
			styleTable = new List<PrintTextStyle>();
			fontTable = new List<string>();
			colorTable = new List<Color>();
			writer = new StreamWriter( Stream );

			// The order matters. The header fills the font, colour and style tables that the walk
			// below looks indexes up in.
			OpenDocument( Stylesheet, this.PaperSettings, this.DocumentInfo );
			WalkFlowDocument( document );
			CloseDocument();

			writer.Flush();
		}
		#endregion

		#region BeginWriteObject
		protected override void BeginWriteObject( FlowDocumentObject o )
		{
			// A cell's closing brace is held back until the next object is known. EndWriteObject
			// needs that to close a row with "\row}" instead of a plain brace.
			if ( justClosedTableCell )
			{
				justClosedTableCell = false;
				writer.Write( "}\r\n" );
			}

			switch ( o.TypeName )
			{
				case "BlockUIContainer":
					BlockUIContainer b = ( BlockUIContainer )o.DependencyObject;
					// Containers whose child is not an Image write nothing.
					if ( b.Child is Image ) WriteImage( b );
					return;
				case "InlineUIContainer":
					InlineUIContainer i = ( InlineUIContainer )o.DependencyObject;
					if ( i.Child is Image ) WriteImage( i );
					return;
				case "LineBreak":
					writer.Write( "\\line\r\n" );
					return;
				case "Paragraph":
				case "Section":
				case "Span":
				case "TableRowGroup":
					ApplyObjectProperties( o );
					return;
				case "Run":
					ApplyObjectProperties( o );
					// Run text is escaped so that braces, backslashes and non-ASCII characters
					// cannot break the RTF group structure.
					writer.Write( ConvertUnicodeToEscapeCodes( ( ( Run )o.DependencyObject ).Text ) );
					return;
				case "SmallCaps":
					writer.Write( "\\scaps " );
					ApplyObjectProperties( o );
					writer.Write( ConvertUnicodeToEscapeCodes( ( ( SmallCaps )o.DependencyObject ).Text ) );
					return;
				case "Superscript":
					writer.Write( "{\\super " );
					ApplyObjectProperties( o );
					writer.Write( ConvertUnicodeToEscapeCodes( ( ( Run )o.DependencyObject ).Text ) );
					return;
				case "Table":
					writer.Write( "\r\n{" ); // creates space between document and table
					WriteTable( ( Table )o.DependencyObject );
					// Set after the table definition is written. EndWriteObject reads it to drop
					// the trailing \par on a cell's last paragraph.
					isInsideTable = true;
					return;
				case "TableCell":
					// The group opened here is closed by the deferred brace after the \cell
					// written in EndWriteObject.
					writer.Write( "{\\pard\\intbl " ); break;
				case "TableRow":
					writer.Write( "\r\n\r\n" ); return;
			}
		}
		bool justClosedTableCell;
		#endregion

		#region EndWriteObject
		protected override void EndWriteObject( FlowDocumentObject o )
		{
			if ( justClosedTableCell )
			{
				justClosedTableCell = false;
				if ( o.TypeName.Equals( "TableRow" ) ) writer.Write( "\\row}\r\n" );
				else writer.Write( "}\r\n" );
			}

			switch ( o.TypeName )
			{
				case "BlockUIContainer":
                case "Breakpoint":
				case "InlineUIContainer":
				case "LineBreak":
				case "Run":
				case "Span":
				case "Section":
				case "TableRowGroup":
					break;
				case "Paragraph":
					// The last paragraph in a cell gets no \par, since \cell already ends it. An
					// extra \par would add an empty line to every cell.
					if ( isInsideTable )
					{
						Paragraph p = ( Paragraph )o.DependencyObject;
						if ( p.Parent is TableCell && p.NextBlock == null ) break;
					}
					writer.Write( "\\par\r\n" ); break;
				case "SmallCaps":
					writer.Write( "\\scaps0 " ); break;
				case "Superscript":
					writer.Write( "}" ); break;
				case "Table":
					isInsideTable = false;
					writer.Write( "}\r\n\r\n" ); // closes the \trowd section
					// Restores plain paragraph formatting after the table and reapplies the
					// current style, if any, without its page width.
					writer.Write( "\\pard\\plain" );
					if ( selectedStyle != null ) WriteStyle( selectedStyle );
					writer.Write( " " ); break; // the '}' above closes only the group opened for the table
				case "TableCell":
					writer.Write( "\\cell" );
					justClosedTableCell = true; break;
				case "TableRow":
					writer.Write( "\\pard\\intbl {\\row}\r\n" ); break;
			}

			// Runs for every object type, so a property set on an object is undone when that
			// object ends.
			RevertObjectProperties( o );
		}
		bool isInsideTable;
		#endregion

		#region BeginStyle
		protected override void BeginStyle( string styleName, StyleType type )
		{
			// Only paragraph styles reset paragraph formatting and get a \s index. Character
			// styles change font formatting only.
			if ( type == StyleType.Paragraph ) writer.Write( "\\pard" );
			writer.Write( "\\plain" );
			selectedStyle = ( PrintTextStyle )Stylesheet[styleName];
			if ( type == StyleType.Paragraph )
			{
				writer.Write( "\\s" );
				// Gives -1 if the style was not put in the style table, for example when the
				// stylesheet was empty.
				writer.Write( styleTable.IndexOf( selectedStyle ) );
			}
			// The running indents start from the style's values. Margin and TextIndent values then
			// add to them and take away from them in pairs.
			currentFirstLineIndent = selectedStyle.FirstLineIndent;
			currentLeftIndent = selectedStyle.LeftIndent;
			currentRightIndent = selectedStyle.RightIndent;
			WriteStyle( selectedStyle, pageWidth );
			if ( styleName.Equals( PrintStyleNames.Caption.ToString() ) ) // add tab stop on captions
			{
				// A right-aligned tab stop at the content width lets caption text be pushed to the
				// right edge.
				writer.Write( "\\tqr" ); writer.Write( "\\tx" ); writer.Write( this.pageWidth ); 
			}
			writer.Write( " " );
		}
		#endregion

		#region EndStyle
		protected override void EndStyle( string styleName, StyleType type )
		{
			if ( selectedStyle != null )
			{
				// Subcaption is a character style, so no blank lines are written after it.
				if ( !selectedStyle.Name.Equals( PrintStyleNames.Subcaption.ToString() ) ) writer.Write( "\r\n\r\n" );
				selectedStyle = null;
			}
		} 
		#endregion

		#region ApplyObjectProperties
		void ApplyObjectProperties( FlowDocumentObject o )
		{
			int appliedPropertyCount = 0;
			foreach ( LocalValueEntry v in o.Properties )
			{
				bool? applied = ApplyObjectProperty( o, v.Property.Name, v.Value );
				if ( applied.HasValue && applied.Value ) appliedPropertyCount++;
			}
			// A single space ends the control words, so the text that follows is not read as part
			// of the last one.
			if ( appliedPropertyCount > 0 ) writer.Write( " " );
		}
		#endregion

		#region RevertObjectProperties
		void RevertObjectProperties( FlowDocumentObject o )
		{
			int revertedPropertyCount = 0;
			foreach ( LocalValueEntry v in o.Properties )
			{
				object value = v.Value;
				object inheritedValue = o.DependencyObject.GetInheritedValue( v );
				bool? reverted = RevertObjectProperty( o, v.Property.Name, value, inheritedValue );
				if ( reverted.HasValue && reverted.Value ) revertedPropertyCount++;				
			}
			if ( revertedPropertyCount > 0 ) writer.Write( " " );
		}
		#endregion

		#region ApplyObjectProperty
		bool? ApplyObjectProperty( FlowDocumentObject o, string name, object value )
		{
			// Tables take their formatting from WriteTable, not from their properties.
			if ( o.DependencyObject is Table ) return null;
			switch ( name )
			{
				case "FontFamily":
					string fontFamily = value.ToString();
					for ( int i = 0; i < fontTable.Count; i++ )
					{
						// The match ignores case. A family missing from the font table writes
						// nothing and counts as not applied.
						if ( fontTable[ i ].Equals( fontFamily, StringComparison.InvariantCultureIgnoreCase ) )
						{
							writer.Write( "\\f" ); writer.Write( i );
							return true;
						}
					} break;
				case "FontSize":
                case "LineHeight":
				case "Style":
				case "Tag":
                case "TextDecorations":
					return null; // no changes
				case "FontStyle":
					switch ( value.ToString() )
					{
						case "Italic":
							writer.Write( "\\i" ); return true;
						case "Normal":
							writer.Write( "\\i0" ); return true;
					} break;
				case "FontWeight":
					FontWeight weight = ( FontWeight )value;
					// Any weight heavier than Normal counts as bold. For example, SemiBold (600)
					// writes \b.
					if ( weight.ToOpenTypeWeight() > FontWeights.Normal.ToOpenTypeWeight() )
						writer.Write( "\\b" );
					else
						writer.Write( "\\b0" );
					return true;
				case "Foreground":
					SolidColorBrush b = value as SolidColorBrush;
					if ( b != null )
					{
						Color color = b.Color;
						int colorIndex = colorTable.IndexOf( color );
						if ( colorIndex >= 0 )
						{
							// the color table was written with an extra 0 entry at the front,
							// so we must increment our array index by one.
							writer.Write( "\\cf" ); writer.Write( colorIndex + 1 );
							return true;
						}
					} break;
				case "Margin":
					Thickness thickness = ( Thickness )value;
					// Margins are in device-independent pixels, 96 to the inch, and add to the
					// style's indent. For example, a left margin of 48 adds 0.5 inch, which is 720
					// twips.
					currentLeftIndent += thickness.Left / Units.WpfPointsPerInch; // convert from device-independent pixel to inches
					currentRightIndent += thickness.Right / Units.WpfPointsPerInch; // convert from device-independent pixel to inches
					writer.Write( "\\li" ); writer.Write( ( int )( currentLeftIndent * Units.TwipsPerInch ) ); // convert from inches to twips
					writer.Write( "\\ri" ); writer.Write( ( int )( currentRightIndent * Units.TwipsPerInch ) ); // convert from inches to twips
					// One pixel times 15 gives twips, because 1440 / 96 = 15. For example, a 10 px
					// top margin writes \sb150.
					int topSpace = ( int )( thickness.Top * Units.TwipsPerWpfPoint );
					int bottomSpace = ( int )( thickness.Bottom * Units.TwipsPerWpfPoint );
					writer.Write( "\\sb" ); writer.Write( topSpace );
					writer.Write( "\\sa" ); writer.Write( bottomSpace );
					return true;
				case "TextIndent":
					// A cast to double. A TextIndent value that is not a double throws here.
					currentFirstLineIndent += ( double )value / Units.WpfPointsPerInch; // convert from device-independent pixel to inches
					writer.Write( "\\fi" ); writer.Write( ( int )( currentFirstLineIndent * Units.TwipsPerInch ) ); // convert from inches to twips
					return true;
			}
			return false;
		} 
		#endregion

		#region RevertObjectProperty
		bool? RevertObjectProperty( FlowDocumentObject o, string name, object value, object inheritedValue )
		{
			if ( o.DependencyObject is Table ) return null;
			switch ( name )
			{
				case "FontFamily":
					// Font family is restored to the current style's font, not to the inherited
					// value. selectedStyle must not be null when a local FontFamily ends.
					FontFamily fontFamily = selectedStyle.FontFamily;
					int index = fontTable.IndexOf( fontFamily.Source );
					if ( index >= 0 )
					{
						writer.Write( "\\f" ); writer.Write( index );
						return true;
					} break;
				case "Foreground":
					Color color = ( inheritedValue is Brush )
						? ( ( SolidColorBrush )inheritedValue ).Color
						: selectedStyle.Color;
					// A colour missing from the table gives 0 after adding one, so nothing is
					// written.
					int colorIndex = colorTable.IndexOf( color ) + 1; // add one to ignore the default '0' for text color
					if ( colorIndex >= 1 )
					{
						writer.Write( "\\cf" ); writer.Write( colorIndex );
						return true;
					} break;
				case "Margin":
					if ( !DataUtilities.AreValuesEqual( value, inheritedValue, EqualityFlags.Default ) )
					{
						Thickness thickness = ( Thickness )value;
						// Takes away exactly what ApplyObjectProperty added, so the running
						// indents go back to their values from before this object.
						currentLeftIndent -= thickness.Left / Units.WpfPointsPerInch; // convert from device-independent pixel to inches
						currentRightIndent -= thickness.Right / Units.WpfPointsPerInch; // convert from device-independent pixel to inches
						writer.Write( "\\li" ); writer.Write( ( int )( currentLeftIndent * Units.TwipsPerInch ) ); // convert from inches to twips
						writer.Write( "\\ri" ); writer.Write( ( int )( currentRightIndent * Units.TwipsPerInch ) ); // convert from inches to twips
						return true;
					}
					return null;
				case "TextIndent":
					if ( DataUtilities.AreValuesEqual( value, inheritedValue, EqualityFlags.Default ) )
						return null;
					currentFirstLineIndent -= ( double )value / Units.WpfPointsPerInch; // convert from device-independent pixel to inches
					writer.Write( "\\fi" ); writer.Write( ( int )( currentFirstLineIndent * Units.TwipsPerInch ) ); // convert from inches to twips
					return true;
			}
			// Any other property is reverted by applying its inherited value again.
			return ApplyObjectProperty( o, name, inheritedValue );
		}
		#endregion

		#region OpenDocument
		void OpenDocument( PrintTextStylesheet stylesheet, PaperSettings paperSettings, DocumentInfo di )
		{
			// \deflang1033 sets the default language for text that has no language given.
			writer.Write( "{\\rtf1\\ansi\\deflang1033\r\n\r\n" ); // this command indicates an RTF document

			WriteFontTable( stylesheet );
			writer.Write( "\r\n" );
			WriteColorTable( stylesheet );
			writer.Write( "\r\n" );
			// With no styles there is no style table. \s indexes then come from an empty list.
			if ( stylesheet != null && stylesheet.Count > 0 )
			{
				WriteStyleTable( stylesheet );
				writer.Write( "\r\n" );
			}

			if ( writesDocumentInfo )
			{
				WriteDocumentInfo( di );
				writer.Write( "\r\n" );
			}

			// Paper settings come last in the header. Body text follows straight after.
			WritePaperWidthAndMargins( paperSettings );
		}
		#endregion

		#region CloseDocument
		void CloseDocument()
		{
			writer.Write( "}" ); // this braces closes the "{\rtf1" section
		} 
		#endregion

		#region WriteFontTable
		void WriteFontTable( PrintTextStylesheet stylesheet )
		{
			writer.Write( "{\\fonttbl\r\n" );
			if ( stylesheet != null )
			{
				foreach ( PrintTextStyle s in stylesheet )
					WriteFont( s.FontFamily.Source );
			}
			// These two fonts are always added after the stylesheet fonts, so they get the last
			// two indexes.
			WriteFont( "LANROTORSymbol" );
			WriteFont( "Symbol" );
			writer.Write( "}\r\n" );
		} 
		#endregion

		#region WriteColorTable
		void WriteColorTable( PrintTextStylesheet stylesheet )
		{
			// The empty entry before the first semicolon is colour 0, the "auto" colour.
			// Stylesheet colours therefore start at \cf1, which is why every lookup adds one.
			writer.Write( "{\\colortbl;\r\n" );
			if ( stylesheet != null )
			{
				foreach ( PrintTextStyle s in stylesheet )
				{
					colorTable.Add( s.Color );
					writer.Write( "\\red" );	writer.Write( ( int )s.Color.R );
					writer.Write( "\\green" );	writer.Write( ( int )s.Color.G );
					writer.Write( "\\blue" );	writer.Write( ( int )s.Color.B );
					writer.Write( ";\r\n" );
				}

				// Red is added only when there is a stylesheet. It always follows the style
				// colours.
				colorTable.Add( Colors.Red );
				writer.Write( "\\red255\\green0\\blue0;" );
			}
			writer.Write( "}\r\n" );
		} 
		#endregion

		#region WriteStyleTable
		void WriteStyleTable( PrintTextStylesheet stylesheet )
		{
			writer.Write( "{\\stylesheet\r\n" );
			// Goes in enum order and writes \s using the enum value. BeginStyle instead writes the
			// position in styleTable, and the two differ if any style is missing.
			foreach ( PrintStyleNames snames in Enum.GetValues( typeof( PrintStyleNames ) ) )
			{
				PrintTextStyle s = stylesheet[ snames ];
				if ( s != null )
				{
					styleTable.Add( s );
					// An RTF style sheet entry is "{\sN formatting name}".
					writer.Write( "{\\s" + ( int )snames );
					WriteStyle( s, pageWidth );
					writer.Write( " " );
					writer.Write( snames.ToString() );
					writer.Write( "}\r\n" );
				}
			}
			writer.Write( "}\r\n" );
		} 
		#endregion

		#region WriteDocumentInfo
		void WriteDocumentInfo( DocumentInfo di )
		{
			writer.Write( "{\\info\r\n" );
			// The title and author are written without escaping.
			writer.Write( "{\\title " ); writer.Write( di.title ); writer.Write( "}\r\n" );
			writer.Write( "{\\author " ); writer.Write( di.author ); writer.Write( "}\r\n" );
			writer.Write( "{\\operator " ); writer.Write( Environment.UserName ); writer.Write( "}\r\n" );
			writer.Write( "{\\creatim" ); WriteCurrentTime(); writer.Write( "}\r\n" );
			writer.Write( "{\\revtim" ); WriteCurrentTime(); writer.Write( "}\r\n" );
			writer.Write( "{\\version1}\r\n" );
			writer.Write( "{\\edmins1}\r\n" );
			writer.Write( "}\r\n\r\n" );
			writer.Write( "\r\n\r\n" );
		} 
		#endregion

		#region WritePaperWidthAndMargins
		void WritePaperWidthAndMargins( PaperSettings paperSettings )
		{
			int paperWidth = ( int )( paperSettings.Size.Width * Units.TwipsPerInch );
			// A folded sheet is printed as two pages side by side, so each page is half the paper
			// width. For example, 11 inches becomes 7920 twips.
			if ( paperSettings.IsFolded ) paperWidth /= 2;

			int leftMargin = ( int )( paperSettings.Margins.Left * Units.TwipsPerInch );
			int rightMargin = ( int )( paperSettings.Margins.Right * Units.TwipsPerInch );

			writer.Write( "\\paperw" ); writer.Write( paperWidth );
			writer.Write( "\\paperh" ); writer.Write( ( int )( paperSettings.Size.Height * Units.TwipsPerInch ) );
			writer.Write( "\\margl" ); writer.Write( leftMargin );
			writer.Write( "\\margr" ); writer.Write( rightMargin );
			writer.Write( "\\margt" ); writer.Write( ( int )( paperSettings.Margins.Top * Units.TwipsPerInch ) );
			writer.Write( "\\margb" ); writer.Write( ( int )( paperSettings.Margins.Bottom * Units.TwipsPerInch ) );

			if ( paperSettings.IsFolded )
			{
				// These book-fold and landscape section flags go with the halved page width.
				writer.Write( @"\bookfold\bookfoldsheets0" );
				writer.Write( @"\lndscpsxn" );
			}

			writer.Write( "\r\n\r\n" );
		}
		#endregion

		#region WriteFont
		void WriteFont( string fontFamily )
		{
			writer.Write( "{\\f" );
			// The font number is its position in fontTable. Both are set together, so \f lookups
			// stay in line with the header.
			writer.Write( fontTable.Count.ToString() );
			fontTable.Add( fontFamily );
			writer.Write( "\\fcharset0" ); // set character set to 'ANSI'
			writer.Write( "\\fprq2" ); // set default font family attribute to variable width
			writer.Write( " " + fontFamily );
			writer.Write( "}\r\n" );
		} 
		#endregion

		#region WriteCurrentTime
		/// <summary>
		/// Each DateTime.Now read is separate. Fields read across a minute boundary can disagree.
		/// </summary>
		void WriteCurrentTime()
		{
			writer.Write( "\\yr" );
			writer.Write( DateTime.Now.Year );
			writer.Write( "\\mo" );
			writer.Write( DateTime.Now.Month );
			writer.Write( "\\dy" );
			writer.Write( DateTime.Now.Day );
			writer.Write( "\\hr" );
			writer.Write( DateTime.Now.Hour );
			writer.Write( "\\min" );
			writer.Write( DateTime.Now.Minute );
		} 
		#endregion

		#region WriteStyle
		void WriteStyle( PrintTextStyle style )
		{
			// The page width of 8640 twips (6 inches) is used when no content width is given.
			WriteStyle( style, 8640 );
		}

		void WriteStyle( PrintTextStyle style, int pageWidth )
		{
			// Subcaption is the only character style. All other styles also get paragraph
			// formatting.
			StyleType type = ( style.Name.Equals( PrintStyleNames.Subcaption.ToString() ) ) ?
				StyleType.Run : StyleType.Paragraph;

			if ( type == StyleType.Paragraph )
			{
				switch ( style.TextAlignment )
				{
					case TextAlignment.Center: writer.Write( "\\qc" ); break;
					case TextAlignment.Right: writer.Write( "\\qr" ); break;
					default: writer.Write( "\\ql" ); break;
				}
				if ( style.FirstLineIndent != 0 )
				{
					writer.Write( "\\fi" );
					writer.Write( ( int )( style.FirstLineIndent * Units.TwipsPerInch ) ); // convert from inches to twips
				}
				if ( style.LeftIndent != 0 )
				{
					// For right-aligned styles, LeftIndent is written as a right indent.
					if ( style.TextAlignment == TextAlignment.Right ) writer.Write( "\\ri" );
					else writer.Write( "\\li" );
					writer.Write( ( int )( style.LeftIndent * Units.TwipsPerInch ) ); // convert from inches to twips
				}
				if ( style.SpaceBeforeParagraph != 0 )
				{
					writer.Write( "\\sb" );
					// Points times 20 gives twips. For example, 6 pt gives \sa120.
					writer.Write( style.SpaceBeforeParagraph * Units.TwipsPerPoint ); // convert from points to twips
				}
				if ( style.SpaceAfterParagraph != 0 )
				{
					writer.Write( "\\sa" );
					writer.Write( style.SpaceAfterParagraph * Units.TwipsPerPoint ); // convert from points to twips
				}
				if ( style.LineSpacing != 1 )
				{
					writer.Write( "\\sl" );
					// With \slmult1, 240 stands for single spacing. For example, 1.5 lines writes
					// \sl360.
					writer.Write( ( int )( style.LineSpacing * 240 ) );
					writer.Write( "\\slmult1" );
				}
			}
			if ( style.FontWeight == FontWeights.Bold ) writer.Write( "\\b" );
			else writer.Write( "\\b0" );
			if ( style.FontStyle == FontStyles.Italic ) writer.Write( "\\i" );
			else writer.Write( "\\i0" );
			if ( style.IsUnderlined ) writer.Write( "\\ul" );
			else writer.Write( "\\ul0" );
			// the color code 0 is no longer valid so we must increment our index by one
			writer.Write( "\\cf" ); writer.Write( colorTable.IndexOf( style.Color ) + 1 );
			writer.Write( "\\f" ); writer.Write( fontTable.IndexOf( style.FontFamily.Source ) );
			// \fs counts half-points, so 12 pt at scale 1 writes \fs24.
			writer.Write( "\\fs" ); writer.Write( ( int )( style.FontSize * 2 * fontScale ) );
		}
		#endregion

		#region WriteTab
		protected override void WriteTab()
		{
			// Ends any underline before the tab, so a tab never draws an underlined gap.
			writer.Write( "\\ul0" );
            writer.Write("\\tab ");
		} 
		#endregion

		#region WriteImage
		void WriteImage( InlineUIContainer uiContainer )
		{
			WriteImage( ( Image )uiContainer.Child,
				( double )uiContainer.GetValue( FrameworkElement.ActualWidthProperty ),
				( double )uiContainer.GetValue( FrameworkElement.ActualHeightProperty ),
				1.0 );
		}

		void WriteImage( BlockUIContainer uiContainer )
		{
			WriteImage( ( Image )uiContainer.Child,
				( double )uiContainer.GetValue( FrameworkElement.ActualWidthProperty ),
				( double )uiContainer.GetValue( FrameworkElement.ActualHeightProperty ),
				1.0 );
		}

		/// <summary>
		/// Serializes the image using RTF escape codes.
		/// See http://msdn.microsoft.com/library/en-us/wordpad/wordpad/pictures.asp for more information.
		/// </summary>
		void WriteImage( Image image, double width, double height, double scale )
		{
			StringBuilder rtfFormattedImage = new StringBuilder();
			Random randGenerator = new Random();
			
			BitmapSource source = ( BitmapSource )image.Source;
			// The image is flattened onto an opaque bitmap using the Body style colour and white.
			// A missing Body style throws before the try block below.
			source = ImageTransformationUtilities.MakeOpaqueBitmap( source,
				this.Stylesheet[ PrintStyleNames.Body ].Color,
				Colors.White );

			ScalableImage img = image as ScalableImage;
			if ( img != null ) scale = img.Scale;

			// The container sizes passed in are replaced by the Image element's own Width and
			// Height.
			width = image.Width;
			height = image.Height;

			try
			{
				double dotsPerInchX = source.DpiX;  // Horizontal resolution of the image in dots per inch
				double dotsPerInchY = source.DpiY; // Vertical resolution of the image in dots per inch

				// See Section 15.9.6.4 of ECMA-376 for more information on these values
				int scaleX = ( int )( scale * 100 );
				int scaleY = ( int )( scale * 100 );
				// HiMetric units (hundredths of a millimetre): pixels × 2540 / DPI. For example,
				// 96 px at 96 DPI gives 2540.
				int hiMetricX = ( int )Math.Round( ( double )width * 2540 / dotsPerInchX ); // HiMetric
				int hiMetricY = ( int )Math.Round( ( double )height * 2540 / dotsPerInchY ); // HiMetric

				// Append RTF formatted image information to the result string
				rtfFormattedImage.Append( "{\\*\\shppict\r\n" ); // Escape code for picture
				rtfFormattedImage.Append( @"{\pict" );				
				
				rtfFormattedImage.Append( @"\picscalex" ); rtfFormattedImage.Append( scaleX ); // Scale Percentage for the X Scale Factor
				rtfFormattedImage.Append( @"\picscaley" ); rtfFormattedImage.Append( scaleY ); // Scale Percentage for the Y Scale Factor
				// Width and Height already carry the scale, so \picw and \pich take the unscaled size.
				rtfFormattedImage.Append( @"\picw" ); rtfFormattedImage.Append( ( int )( ( float )hiMetricX / scale ) ); // Bitmap Width in Pixels
				rtfFormattedImage.Append( @"\pich" ); rtfFormattedImage.Append( ( int )( ( float )hiMetricY / scale ) ); // Bitmap Height in Pixels
				rtfFormattedImage.Append( @"\pngblip" ); // PNG format MIME encoding
				// The random tag and the GUID give each picture a different identifier in this
				// output.
				rtfFormattedImage.Append( @"\bliptag" ); rtfFormattedImage.Append( randGenerator.Next() ); // Bookmarking tag that will ensure that...
				rtfFormattedImage.Append( @"{\*\blipuid " ); // bitmap cuts in Microsoft ClipArt and...
				string picid = Guid.NewGuid().ToString();
				rtfFormattedImage.Append( picid.Replace( "-", "" ) ); // MS Office will be recognized as Wordart
				rtfFormattedImage.Append( "}" ); // PicId must be a unique integer
				rtfFormattedImage.Append( "\r\n" );

				// Copy data from the source to the destination for the image stream
				MemoryStream sourceStream = new MemoryStream();
				try
				{
                    ImageSerializationUtilities.SavePng( source, sourceStream );
					byte[] buffer = sourceStream.ToArray();
                    // PNG bytes are written as hex with no separators, which is the form RTF
                    // expects inside \pict.
                    string data = BitConverter.ToString(buffer);
					rtfFormattedImage.Append( data.Replace( "-", "" ) );
				}
				finally
				{
					sourceStream.Dispose();
				}
				// End the RTF special string
				rtfFormattedImage.Append( "}" );
				rtfFormattedImage.Append( "}\r\n" );
				// Write the RTF formatted image to the output
				writer.Write( rtfFormattedImage.ToString() );
			}
			catch ( Exception ex )
			{
				// A failed image is logged and left out, so the rest of the document is still
				// written.
				AppUtilities.AppLog.WriteLine( "RtfSerializer.WriteImage: " + ex.Message );
				AppUtilities.AppLog.WriteLine( ex.GetCallStack().WithoutOverloads );
			}
		} 
		#endregion

		#region ConvertUnicodeToEscapeCodes
		static string ConvertUnicodeToEscapeCodes( string text )
		{
			StringBuilder b = new StringBuilder();
			for ( int i = 0; i < text.Length; i++ )
			{
				char c = text[ i ];

				switch ( c )
				{
					case '<':
						b.Append( @"\'3c" ); // set the character to < (less than sign)
						break;
					case '>':
						b.Append( @"\'3e" ); // set the character to > (greater than sign)
						break;
					case '\\':
						b.Append( @"\\" ); // set the character to a backslash
						break;
					case '{':
						b.Append( @"\{" ); // set the character to an opened curly brace 
						break;
					case '}':
						b.Append( @"\}" ); // set the character to a closed curly brace
						break;
					case '©':
						b.Append( @"\'a9" ); // set the character to a copyright sign
						break;
					case '“':
						b.Append( @"\'93" ); // set the character to an opening double quote
						break;
					case '”':
						b.Append( @"\'94" ); // set the character to a closing double quote
						break;
					case '‘':
						b.Append( @"\lquote " ); // set the character to an opening signle quote
						break;
					case '’':
						b.Append( @"\rquote " ); // set the character to an closing signle quote
						break;
					case '—':
						b.Append( @"\emdash " ); // set the character to an emdash
						break;
					case '–':
						b.Append( @"\endash " ); // set the character to an endash
						break;
					default:
						short value = ( short )c;
						// Plain ASCII below 127 is copied as it is. Characters 127–255 use \'hh
						// escapes.
						if ( c < 127 )
						{
							b.Append( c );
						}
						else if ( c <= 255 )
						{
							string sym = string.Format( @"\'{0}", value.ToString( "X2" ) );
							b.Append( sym );
						}
						else
						{
							// Char is a Unicode Character
							// must be 16-bit signed value, so the following call will return a Unicode
							string sym = string.Format( @"\u{0}?", value );
							b.Append( sym );
						}
						break;
				}
			}
			return b.ToString();
		}
		#endregion

		#region WriteTable
		void WriteTable( Table table )
		{
			WriteTable( table.BorderThickness );
		}

		void WriteTable( Thickness borderThickness )
		{
			int marginLeft = 0;
			if ( selectedStyle != null ) marginLeft += ( int )( selectedStyle.LeftIndent * Units.TwipsPerInch );
			// The table is always two columns: a fixed 300-twip first column, and a second column
			// running to the content width.
			int firstColumnWidth = 300;
			int rightColumns = 1;
			// For example, a 9360 content width with a 0.5 inch (720 twip) indent gives 9360 −
			// 1020 = 8340.
			int secondColumnWidth = pageWidth / rightColumns - ( marginLeft + firstColumnWidth );

			// begin table bounderies
			writer.Write( "\\trowd" );
			
			writer.Write( " \\trql" );
			writer.Write( "\\trgaph108\\trleft" ); // Gaphalf=108, followed by the left offset from the relevant edge
			writer.Write( marginLeft );
			writer.Write( "\r\n" );

			// define table cell borders                
            writer.Write( string.Format("\\trbrdrt\\brdrs\\brdrw{0} \r\n", borderThickness.Top));
            writer.Write( string.Format("\\trbrdrl\\brdrs\\brdrw{0} \r\n", borderThickness.Left));
            writer.Write( string.Format("\\trbrdrb\\brdrs\\brdrw{0} \r\n", borderThickness.Bottom));
            writer.Write( string.Format("\\trbrdrr\\brdrs\\brdrw{0} \r\n", borderThickness.Right));
            writer.Write( string.Format("\\trbrdrh\\brdrs\\brdrw{0} \r\n", borderThickness.Top));
            writer.Write( string.Format("\\trbrdrv\\brdrs\\brdrw{0} \r\n", borderThickness.Left));

			// Set the default cell size to using an absolute indentation and 
			// measure the padding of every cell in twips.
			writer.Write( "\\trftsWidth3\\trftsWidthB0\\trftsWidthA0\r\n" );
            writer.Write(string.Format("\\trpaddfl{0}", 3));
            writer.Write(string.Format("\\trpaddft{0}", 3));
            writer.Write(string.Format("\\trpaddfb{0}", 3));
            writer.Write(string.Format("\\trpaddfr{0}\r\n", 3));

			// write the size of the first and second cells
			writer.Write( "\\clftsWidth3\\clwWidth" ); writer.Write( firstColumnWidth );
 			writer.Write( "\\clshdrawnil " );
			// \cellx gives each column's right edge from the left, so the first edge is the indent
			// plus the first width.
			writer.Write( "\\cellx" ); writer.Write( ( int )marginLeft + firstColumnWidth ); // column widths are cumulative
			writer.Write( "\r\n" );

			writer.Write( "\\clftsWidth3\\clwWidth" ); writer.Write( secondColumnWidth );
			writer.Write( "\\clshdrawnil " );
			writer.Write( "\\cellx" ); writer.Write( pageWidth ); // column widths are cumulative
			writer.Write( "\r\n" );
		} 
		#endregion

		#region Declarations
		StreamWriter writer;
		PrintTextStyle selectedStyle;
		List<PrintTextStyle> styleTable;
		List<string> fontTable;
		List<Color> colorTable;
		double currentLeftIndent;
		double currentRightIndent;
		double currentFirstLineIndent;
		#endregion
	}
}
