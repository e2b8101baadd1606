/*
 * Templated control that edits one stanza's text in an XdmlEditor taken from the template part
 * PART_Editor. Text assigned through Xaml before the template exists is buffered and loaded in
 * OnApplyTemplate. IsSelected and StanzaLabel are dependency properties for the template to bind
 * to; Selected is raised when the inner editor gets focus, and pasted content is normalized.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LANROTOR.Controls;

namespace LANROTOR.Controls
{
	public class StanzaTextEditor : Control, RENVATRA.Controls.ICanHasChanges
	{
		#region DependencyProperties

		/// <summary>
		/// Defaults to false and is only set from outside; the control never changes it itself.
		/// </summary>
		public static readonly DependencyProperty IsSelectedProperty =
			DependencyProperty.Register("IsSelected", typeof(bool), typeof(StanzaTextEditor),
			   new PropertyMetadata(false));

		/// <summary>
		/// Has no CLR wrapper; in this class only the Stanza setter writes it.
		/// </summary>
		public static readonly DependencyProperty StanzaLabelProperty =
			DependencyProperty.Register("StanzaLabel", typeof(string), typeof(StanzaTextEditor), new PropertyMetadata(""));

		#endregion

		static StanzaTextEditor()
		{
			// Makes the theme style keyed by this type supply the template, which is expected to
			// contain PART_Editor.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(StanzaTextEditor), new FrameworkPropertyMetadata(typeof(StanzaTextEditor)));
		}

		private RENVATRA.Controls.XdmlEditor xamlEditor;
		private Data.Stanza stanza;
		/// <summary>
		/// Xaml set before the template is applied; reset to null once it has been loaded.
		/// </summary>
		private string loadOnApplyTemplate;
		private event EventHandler selected;

		public event EventHandler Selected
		{
			add { selected += value; }
			remove { selected -= value; }
		}

		public bool IsSelected
		{
			get
			{
				return (bool)this.GetValue(IsSelectedProperty);
			}
			set
			{
				this.SetValue(IsSelectedProperty, value);
			}
		}

		public Data.Stanza Stanza
		{
			get { return this.stanza; }
			set
			{
				// The label copies Name at assignment only, so later renames of the same stanza do
				// not update it.
				this.stanza = value;
				if (this.stanza == null)
				{
					this.SetValue(StanzaLabelProperty, "");
				}
				else
				{
					this.SetValue(StanzaLabelProperty, this.stanza.Name);
				}
			}
		}

		public string Xaml
		{
			get
			{
				// Before the template exists, returns the buffered text, or empty if none was set.
				if (xamlEditor == null)
					return loadOnApplyTemplate ?? string.Empty;
				return xamlEditor.SaveXdml();
			}
			set
			{
				if (xamlEditor == null)
					loadOnApplyTemplate = value;
				else
					xamlEditor.LoadXdml(value);
			}
		}

		/// <summary>
		/// Reports false until the template is applied, because xamlEditor is null before that.
		/// </summary>
		public bool HasChanges
		{
			get
			{
				return xamlEditor != null && xamlEditor.IsDirty;
			}
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// If the part is missing or of another type, xamlEditor stays null and Xaml keeps
			// buffering.
			this.xamlEditor = this.GetTemplateChild("PART_Editor") as RENVATRA.Controls.XdmlEditor;
			if (this.xamlEditor != null)
			{
				this.xamlEditor.GotFocus += new RoutedEventHandler(editor_GotFocus);
				this.xamlEditor.NormalizePaste += xamlEditor_NormalizePaste;
				if (this.loadOnApplyTemplate != null)
				{
					// xamlEditor is now set, so this assignment reaches LoadXdml; the buffer is
					// cleared afterwards so later reads come from the editor.
					this.Xaml = this.loadOnApplyTemplate;
					this.loadOnApplyTemplate = null;
				}
			}
		}

		private void editor_GotFocus(object sender, RoutedEventArgs e)
		{
			// Lets a parent mark this editor as selected when the user moves into it.
			if (this.selected != null)
				this.selected(this, EventArgs.Empty);
		}

		void xamlEditor_NormalizePaste(object sender, RENVATRA.Controls.NormalizePasteEventArgs e)
		{
			// A new normalizer is built for each paste.
			var n = new RENVATRA.Documents.XamlNormalizer();
			e.ApplyNormalization(n);
		}
	}
}
