/*
 * A RichTextBox that loads and saves its document through the document's LoadXdml,
 * LoadXdmlPackage, SaveXaml and SaveXdmlPackage methods, accepting text, UTF-8 bytes, streams or
 * packages. It cancels pastes whose content contains a table and adds an extra format to copied
 * data. It also changes what Delete and Return do inside a table row that belongs to a
 * CustomListItem.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

using RENVATRA.Documents;

namespace RENVATRA.Controls
{
	public class XamlEditor2 : RichTextBox
	{
		public XamlEditor2()
		{
			// Both handlers are registered per instance; they are virtual so subclasses can change
			// the paste and copy rules.
			DataObject.AddPastingHandler( this, OnPasting );
            DataObject.AddCopyingHandler( this, OnCopying );
		}

		public bool IsSpellCheckEnabled
		{
			// Wraps the attached SpellCheck.IsEnabled property on this control.
			get{ return (bool)GetValue( SpellCheck.IsEnabledProperty ); }
			set{ SetValue( SpellCheck.IsEnabledProperty, value ); }
		}

		public string Xaml
		{
			get{ return SaveXaml(); }
			set{ LoadXaml( value ); }
		}
		
		public void LoadXaml( byte[] bytes )
		{
			// Bytes are always decoded as UTF-8 before loading.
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
			// Clears by selecting everything and running the Delete editing command, so the
			// removal goes through the normal editing path instead of replacing the document.
			SelectAll();
			EditingCommands.Delete.Execute( null, this );
		}
		
		public string SaveXaml()
		{
			return Document.SaveXaml();
		}
		
		public XdmlPackage SaveXamlPackage()
		{
			return Document.SaveXdmlPackage();
		}
		
		public List<T> GetSelectedBlocks<T>() where T : Block
		{
			return Document.GetSelectedBlocks<T>( Selection.Start, Selection.End );
		}
		
		protected virtual void OnPasting( object sender, DataObjectPastingEventArgs e )
		{
			string xaml = null;

			// Plain XAML is checked before a XAML package; a package stream is opened and its XAML
			// extracted, so both paths reach the same table test.
			if( e.DataObject.GetDataPresent( DataFormats.Xaml ) )
			{
				xaml = (string)e.DataObject.GetData( DataFormats.Xaml );
			}
			else if( e.DataObject.GetDataPresent( DataFormats.XamlPackage ) )
			{
                XdmlPackage xp = XdmlPackage.Open( (Stream)e.DataObject.GetData( DataFormats.XamlPackage ), true );
                xaml = xp.GetXaml();
			}
			
			// The test is a plain substring search for "<Table" in the markup. The message box is
			// queued on the dispatcher so it shows after this handler returns, and the paste
			// itself is cancelled.
			if( xaml != null && xaml.Contains( "<Table" ) )
			{
                this.Dispatcher.BeginInvokeSafe( () =>
                {
				    MessageBox.Show( AppUtilities.AppTitle + " does not at this time support pasting tables.", AppUtilities.AppTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk );
                } );

				e.CancelCommand();
			}
		}

        protected virtual void OnCopying( object sender, DataObjectCopyingEventArgs e )
        {
            // Adds an "Xdml" entry to every copied data object, next to the formats the
            // RichTextBox already writes.
            e.DataObject.SetData( "Xdml", "" );
        }

        protected override void OnPreviewKeyDown( KeyEventArgs e )
        {
            TextSelection selection = Selection;

            if( e.Key == Key.Delete )
            {
                // Delete inside a table row of a CustomListItem removes the whole list item and
                // marks the key handled.
                DependencyObject start = selection.End.Parent;

                if( start is TableRow )
                {
                    TableRow tr = (TableRow)start;
                    CustomListItem cli = tr.FindParent<CustomListItem>();

                    if( cli != null )
                    {
                        cli.RemoveFromParent();
                        e.Handled = true;
                    }
                }
            }
            else if( e.Key == Key.Return )
            {
                DependencyObject start = selection.End.Parent;

                if( start is TableRow )
                {
                    TableRow tr = (TableRow)start;
                    CustomListItem cli = tr.FindParent<CustomListItem>();

                    if( cli != null )
                    {
                        // Return there adds an empty paragraph after the list item and puts the
                        // caret at its start, instead of editing the row.
                        Paragraph newParagraph = new Paragraph();

                        cli.SiblingBlocks.InsertAfter( cli, newParagraph );

                        Selection.Select( newParagraph.ContentStart, newParagraph.ContentStart );

                        e.Handled = true;
                    }
                }
            }

            // The base handler still runs even when e.Handled was set above.
            base.OnPreviewKeyDown( e );
        }
	}
}
