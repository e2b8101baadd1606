namespace LANROTOR.Controls {
   using RENVATRA.Data;
   using RENVATRA.Documents;
   using System;
   using System.ComponentModel;
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Data;
   using System.Windows.Documents;
   using System.Windows.Media;

   public class StyleProvider : ContentControl {

      public static readonly DependencyProperty StylesheetProperty;

      static StyleProvider() {
         // The stylesheet given in the metadata is the one default shared by every StyleProvider.
         // StylesheetPropertyChanged runs on each later assignment, including the one in the
         // constructor.
         StylesheetProperty = DependencyProperty.Register(
            "Stylesheet", typeof(PrintTextStylesheet), typeof(StyleProvider),
            new FrameworkPropertyMetadata(new PrintTextStylesheet(), new PropertyChangedCallback(StylesheetPropertyChanged))
         );
      }

      /// <summary>
      /// Each Style is paired with the TextStyle of the same name in InstantiateStyle and is also
      /// registered in Resources.
      /// </summary>
      private Style sBody, sCaption, sHeading, sRubric, sSubcaption, sCopyright;

      /// <summary>
      /// These objects are the binding sources of the style setters and are never replaced.
      /// Stylesheet values are copied into them, so the bindings made in the constructor keep
      /// pointing at the same objects.
      /// </summary>
      private TextStyle tsBody = new TextStyle();
      private TextStyle tsCaption = new TextStyle();
      private TextStyle tsHeading = new TextStyle();
      private TextStyle tsRubric = new TextStyle();
      private TextStyle tsSubcaption = new TextStyle();
      private TextStyle tsCopyright = new TextStyle();

      public StyleProvider() {
         // The styles must exist before Stylesheet is assigned below. That assignment fires the
         // change callback, whose ApplyStylesheet call returns at once because the control is not
         // yet loaded.
         sBody = InstantiateStyle(typeof(Body), tsBody);
         sCaption = InstantiateStyle(typeof(Caption), tsCaption);
         sHeading = InstantiateStyle(typeof(Heading), tsHeading);
         sRubric = InstantiateStyle(typeof(Rubric), tsRubric);
         sSubcaption = InstantiateStyle(typeof(Subcaption), tsSubcaption);
         sCopyright = InstantiateStyle(typeof(Copyright), tsCopyright);
         
         // Each instance gets its own stylesheet so edits raise this control's change handlers.
         Stylesheet = new PrintTextStylesheet();

         this.Loaded += new RoutedEventHandler(StyleProvider_Loaded);
      }

      public PrintTextStylesheet Stylesheet {
         get { return (PrintTextStylesheet)GetValue(StylesheetProperty); }
         set { SetValue(StylesheetProperty, value); }
      }

		public void ApplyStylesheet(PrintTextStylesheet stylesheet) {
			// Before Loaded nothing is copied, and OnLoaded later calls Refresh to catch up. A
			// null stylesheet leaves every TextStyle with its previous values.
			if (!IsLoaded) return;

         if (stylesheet != null) {
            // An entry the stylesheet returns as null is skipped by ApplyStyle, so that TextStyle
            // keeps its earlier values.
            ApplyStyle(stylesheet[PrintStyleNames.Body], tsBody);
            ApplyStyle(stylesheet[PrintStyleNames.Caption], tsCaption);
            ApplyStyle(stylesheet[PrintStyleNames.Heading], tsHeading);
            ApplyStyle(stylesheet[PrintStyleNames.Rubric], tsRubric);
            ApplyStyle(stylesheet[PrintStyleNames.Subcaption], tsSubcaption);
            ApplyStyle(stylesheet[PrintStyleNames.Copyright], tsCopyright);
         }
		}

      public void Refresh() {
         ApplyStylesheet(Stylesheet);
      }

      public void Reset() {
         // Assigning a fresh stylesheet goes through the change callback, which unsubscribes from
         // the old one and applies the new one.
         Stylesheet = new PrintTextStylesheet();
      }

		private static void StylesheetPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
         StyleProvider sp = (StyleProvider)o;
         if (sp == null) return;

         var oldValue = e.OldValue as PrintTextStylesheet;
         if (oldValue != null) {
            // Removing the handlers stops edits to a stylesheet that is no longer assigned from
            // refreshing this control. Removal works with a new delegate because delegates compare
            // equal when their target and method match.
            oldValue.PropertyChanged -= new PropertyChangedEventHandler(sp.stylesheet_PropertyChanged);
            oldValue.ItemPropertyChanged -= new ItemPropertyChangedEventHandler(sp.stylesheet_ItemPropertyChanged);
         }

         var newValue = e.NewValue as PrintTextStylesheet;
         if (newValue != null) {
            newValue.PropertyChanged += new PropertyChangedEventHandler(sp.stylesheet_PropertyChanged);
            newValue.ItemPropertyChanged += new ItemPropertyChangedEventHandler(sp.stylesheet_ItemPropertyChanged);
         }

         sp.ApplyStylesheet(newValue);
		}

      private void stylesheet_PropertyChanged(object sender, PropertyChangedEventArgs e) {
         // Any property change, whatever its name, re-copies all six styles.
         Refresh();
      }

		private void stylesheet_ItemPropertyChanged(object sender, ItemPropertyChangedEventArgs e) {
			Refresh();
		}

		private void StyleProvider_Loaded(object sender, RoutedEventArgs e) {
			OnLoaded(e);
		}

		/// <summary>
		/// Builds a Style for the given element type whose eleven setters each bind a text or block
		/// property to the same-named property of ts. Font size is the exception, as it binds to
		/// WpfFontSize. Adding the style to Resources keyed by the type makes it the implicit style
		/// for that type inside this control's content. Resources.Add throws if the type is already
		/// a key, so each type may be instantiated only once per control.
		/// </summary>
		private Style InstantiateStyle(Type type, TextStyle ts) {
			Style s = new Style(type);
			s.Setters.Add(new Setter(TextElement.FontFamilyProperty, new Binding { Source = ts, Path = new PropertyPath("FontFamily") }));
			s.Setters.Add(new Setter(TextElement.FontSizeProperty, new Binding { Source = ts, Path = new PropertyPath("WpfFontSize") }));
			s.Setters.Add(new Setter(TextElement.FontStyleProperty, new Binding { Source = ts, Path = new PropertyPath("FontStyle") }));
			s.Setters.Add(new Setter(TextElement.FontWeightProperty, new Binding { Source = ts, Path = new PropertyPath("FontWeight") }));
			s.Setters.Add(new Setter(TextElement.ForegroundProperty, new Binding { Source = ts, Path = new PropertyPath("Foreground") }));
			s.Setters.Add(new Setter(Block.LineHeightProperty, new Binding { Source = ts, Path = new PropertyPath("LineHeight") }));
			s.Setters.Add(new Setter(Block.LineStackingStrategyProperty, new Binding { Source = ts, Path = new PropertyPath("LineStackingStrategy") }));
			s.Setters.Add(new Setter(Block.MarginProperty, new Binding { Source = ts, Path = new PropertyPath("Margin") }));
			s.Setters.Add(new Setter(Block.TextAlignmentProperty, new Binding { Source = ts, Path = new PropertyPath("TextAlignment") }));
			s.Setters.Add(new Setter(Paragraph.TextDecorationsProperty, new Binding { Source = ts, Path = new PropertyPath("TextDecorations") }));
         s.Setters.Add(new Setter(Paragraph.TextIndentProperty, new Binding { Source = ts, Path = new PropertyPath("TextIndent") }));
         
         Resources.Add(type, s);

         return s;
		}

		private void ApplyStyle(TextStyle tsSource, TextStyle tsDest) {
			if (tsSource == null) return;
			if (tsDest == null) return;

			// CopyTo writes the source values into the existing destination object, which the
			// style bindings read.
			tsSource.CopyTo(tsDest);
		}

		/// <summary>
		/// Derived controls can override this; the base version applies the current stylesheet once
		/// the control is loaded.
		/// </summary>
		protected virtual void OnLoaded(RoutedEventArgs e) {
			Refresh();
		}

	}
}
