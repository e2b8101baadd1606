/*
 * Displays a FlowDocument that the control owns, inside a FlowDocumentScrollViewer2 taken from its
 * template as "viewer". The document's page padding and maximum width are bound to PageMargins and
 * PageWidth, and the document is handed to the viewer in OnApplyTemplate. When
 * DisableTextSelection is true, which IsContentCopyrighted forces through coercion, selection is
 * switched off. In that mode, dragging with the left button scrolls the content vertically, with
 * hand cursors.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using RENVATRA.Controls.Utilities;
using RENVATRA.Documents;

namespace RENVATRA.Controls
{
	public class XamlViewer : UserControl
	{
		public static readonly DependencyProperty IsContentCopyrightedProperty;
		public static readonly DependencyProperty DisableTextSelectionProperty;
		public static readonly DependencyProperty PageMarginsProperty;
		public static readonly DependencyProperty PageWidthProperty;
		public static readonly DependencyProperty RulerVisibilityProperty;
		public static readonly DependencyProperty ZoomProperty;

		/// <summary>
		/// Null until the template is applied; Clear and OnDisableTextSelectionPropertyChanged
		/// return early while it is null.
		/// </summary>
		protected FlowDocumentScrollViewer2 viewer;
		private bool isGripped;
		/// <summary>
		/// The scroll host is found lazily on the first grip; if the template has no
		/// PART_ContentHost it stays null and dragging does nothing.
		/// </summary>
		private ScrollViewer scroller;
		private FlowDocument document = new FlowDocument();
		/// <summary>
		/// Scroll anchor: the vertical offset plus the pointer's Y at the moment of gripping, NaN
		/// when not gripped.
		/// </summary>
		private double gripY = double.NaN;

		static XamlViewer()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata( typeof( XamlViewer ), new FrameworkPropertyMetadata( typeof( XamlViewer ) ) );
			
			IsContentCopyrightedProperty = DependencyProperty.Register( "IsContentCopyrighted", typeof( bool ), typeof( XamlViewer ), new PropertyMetadata( false, IsContentCopyrightedPropertyChanged ) );
            // DisableTextSelection has a coerce callback, so its effective value can differ from
            // the value set: it reads true whenever IsContentCopyrighted is true.
            DisableTextSelectionProperty = DependencyProperty.Register( "DisableTextSelection", typeof( bool ), typeof( XamlViewer ), new PropertyMetadata( false, DisableTextSelectionPropertyChanged, CoerceDisableTextSelectionProperty ) );
            PageMarginsProperty = DependencyProperty.Register("PageMargins", typeof(Thickness), typeof(XamlViewer), new FrameworkPropertyMetadata(new Thickness(7)));
			// Infinity by default, so MaxPageWidth places no limit until a width is set.
			PageWidthProperty = DependencyProperty.Register("PageWidth", typeof(double), typeof(XamlViewer), new FrameworkPropertyMetadata(Double.PositiveInfinity));
			RulerVisibilityProperty = DependencyProperty.Register( "RulerVisibility", typeof( Visibility ), typeof( XamlViewer ), new FrameworkPropertyMetadata( Visibility.Visible ) );
			// Zoom defaults to 100 and binds two-way by default.
			ZoomProperty = DependencyProperty.Register( "Zoom", typeof( double ), typeof( XamlViewer ), new FrameworkPropertyMetadata( 100.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault ) );
		}

        public XamlViewer()
		{
            document = new FlowDocument();
            document.Background = Brushes.Transparent;
			document.FontFamily = new FontFamily( "Segoe UI" );
			document.FontSize = 12;
			document.FontWeight = FontWeights.Normal;
			document.FontStyle = FontStyles.Normal;
			document.TextAlignment = TextAlignment.Left;
			document.LineHeight = Double.NaN;
			
			// The bindings use this control as source, so later changes to PageMargins or
			// PageWidth update the document's padding and width.
			document.SetBinding( FlowDocument.PagePaddingProperty, new Binding(){ Source = this, Path = new PropertyPath( "PageMargins" ) } );
			document.SetBinding( FlowDocument.MaxPageWidthProperty, new Binding(){ Source = this, Path = new PropertyPath( "PageWidth" ) } );
		}

		public bool DisableTextSelection
		{
			get{ return (bool)GetValue( DisableTextSelectionProperty ); }
			set{ SetValue( DisableTextSelectionProperty, value ); }
		}

		public FlowDocument Document
		{
			get{ return document; }
		}

        public bool IsContentCopyrighted
        {
            get{ return (bool)GetValue( IsContentCopyrightedProperty ); }
            set{ SetValue( IsContentCopyrightedProperty, value ); }
        }

        public Thickness PageMargins
        {
            get{ return (Thickness)GetValue( PageMarginsProperty ); }
            set{ SetValue( PageMarginsProperty, value ); }
        }

		public double PageWidth
		{
			get{ return (double)GetValue( PageWidthProperty ); }
			set{ SetValue( PageWidthProperty, value ); }
		}
		
		public bool ShowRuler
		{
			get{ return RulerVisibility == Visibility.Visible; }
			set{ RulerVisibility = value ? Visibility.Visible : Visibility.Collapsed; }
		}
		
		public Visibility RulerVisibility
		{
			get{ return (Visibility)GetValue( RulerVisibilityProperty ); }
			set{ SetValue( RulerVisibilityProperty, value ); }
		}

		public string Xaml
		{
			get{ return Document.SaveXaml(); }
			set{ LoadXaml( value ); }
		}
		
		public double Zoom
		{
			get{ return (double)GetValue( ZoomProperty ); }
			set{ SetValue( ZoomProperty, value ); }
		}

        public void LoadXaml( byte[] bytes )
        {
            Document.LoadXdml( System.Text.Encoding.UTF8.GetString( bytes ) );
        }

        public void LoadXaml( Stream stream )
        {
            Document.LoadXdml( new StreamReader( stream ).ReadToEnd() );
        }

        public void LoadXaml( string xaml )
        {
            Document.LoadXdml( xaml );
        }

        public void LoadXamlPackage( byte[] bytes )
        {
            Document.LoadXdmlPackage( XdmlPackage.Open( bytes, true ) );
        }

        public void LoadXamlPackage( Stream stream )
        {
            Document.LoadXdmlPackage( XdmlPackage.Open( stream, true ) );
        }

        public void LoadXamlPackage( XdmlPackage package )
        {
            Document.LoadXdmlPackage( package );
        }

        public void Clear()
        {
            if( viewer == null )
            {
                return;
            }

            // Clears the viewer's document, which after OnApplyTemplate is the same object as
            // Document; before the template is applied nothing happens.
            viewer.Document.Blocks.Clear();
        }

        public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			viewer = (FlowDocumentScrollViewer2)GetTemplateChild( "viewer" );
            // The selection state is applied only now, because changes to DisableTextSelection
            // made before the template existed returned early with no viewer.
            viewer.Document = document;

            OnDisableTextSelectionPropertyChanged();
		}

        private void OnDisableTextSelectionPropertyChanged()
        {
            if( viewer == null )
            {
                return;
            }

            bool newValue = this.DisableTextSelection;
            
            // Selection is enabled exactly when DisableTextSelection is false.
            viewer.IsSelectionEnabled = !newValue;
                
            if( newValue )
            {
                // The open-hand cursor is loaded from a resource stream and set on the document,
                // so it shows over the content rather than over the whole viewer.
                MemoryStream stream = new MemoryStream( Properties.Resources.curHandOpen );
                Cursor cursor = new Cursor( stream );

                viewer.Document.SetValue( FrameworkElement.CursorProperty, cursor );

                // Preview handlers see the mouse before the viewer's own handling; the else branch
                // removes them again when the property turns false.
                viewer.PreviewMouseLeftButtonDown += viewer_PreviewMouseLeftButtonDown;
                viewer.PreviewMouseLeftButtonUp += viewer_PreviewMouseLeftButtonUp;
                viewer.PreviewMouseMove += viewer_PreviewMouseMove;
                viewer.MouseLeave += viewer_MouseLeave;
            }
            else
            {
                viewer.Document.ClearValue( FrameworkElement.CursorProperty );

                viewer.PreviewMouseLeftButtonDown -= viewer_PreviewMouseLeftButtonDown;
                viewer.PreviewMouseLeftButtonUp -= viewer_PreviewMouseLeftButtonUp;
                viewer.PreviewMouseMove -= viewer_PreviewMouseMove;
                viewer.MouseLeave -= viewer_MouseLeave;
            }
        }
		
		private static void IsContentCopyrightedPropertyChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
		{
			// Re-running coercion makes DisableTextSelection take the new IsContentCopyrighted
			// value into account; when that changes its effective value, the change callback below
			// updates the viewer.
			sender.CoerceValue( XamlViewer.DisableTextSelectionProperty );
		}

        private static void DisableTextSelectionPropertyChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
        {
            XamlViewer ctl = (XamlViewer)sender;

            ctl.OnDisableTextSelectionPropertyChanged();
        }

		private static object CoerceDisableTextSelectionProperty( DependencyObject sender, object baseValue )
		{
			if( (bool)sender.GetValue( IsContentCopyrightedProperty ) )
			{
				return true;
			}
			else
			{
				return baseValue;
			}
		}
		
		/// <summary>
		/// Setting the same value does nothing. A grip only starts when the scroll host is found;
		/// otherwise isGripped stays false and every move is ignored.
		/// </summary>
		private bool IsGripped
		{
			get{ return isGripped; }
			set
			{
				if( isGripped == value )
				{
					return;
				}
				
				if( value )
				{
                    if( scroller == null )
                    {
                        scroller = (ScrollViewer)viewer.Template.FindName( "PART_ContentHost", viewer );
                    }

					if( scroller != null )
					{
						isGripped = true;
						// For example, with offset 200 and the pointer at Y 50, gripY is 250;
						// moving the pointer up to Y 30 scrolls to 250 − 30 = 220, so the content
						// follows the pointer.
						gripY = scroller.VerticalOffset + MouseUtilities.GetMousePosition( viewer ).Y;
                        Document.SetValue( FrameworkElement.CursorProperty, CustomCursors.HandGrip );
					}
				}
				else
				{
					isGripped = false;
					gripY = double.NaN;
                    // Releasing puts the open-hand cursor back on the document, matching the
                    // cursor shown before the grip.
                    Document.SetValue( FrameworkElement.CursorProperty, CustomCursors.HandOpen );
				}
			}
		}

		private void viewer_PreviewMouseLeftButtonUp( object sender, MouseButtonEventArgs e )
		{
			IsGripped = false;
		}
		
		private void viewer_MouseLeave( object sender, MouseEventArgs e )
		{
			// Leaving the viewer also ends the grip, so a grip never continues once the pointer
			// has left the viewer.
			IsGripped = false;
		}

		private void viewer_PreviewMouseMove( object sender, MouseEventArgs e )
		{
			if( isGripped && scroller != null )
			{
                double oldY = gripY - MouseUtilities.GetMousePosition( viewer ).Y;
                scroller.ScrollToVerticalOffset( oldY );
			}
		}

		private void viewer_PreviewMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			// Only presses on an image, a text element or the document itself start a grip, so
			// presses elsewhere, such as on the scroll bars, keep their normal behaviour. Focus
			// then moves to the viewer.
			if( e.OriginalSource is System.Windows.Controls.Image || e.OriginalSource is TextElement || e.OriginalSource is FlowDocument )
			{
				IsGripped = true;
				viewer.Focus();
			}
		}
    }
}
