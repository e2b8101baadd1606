using static RENVATRA.AppUtilities;
using RENVATRA.Data;
using RENVATRA.Documents;
using RENVATRA.Imaging;
using RENVATRA.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LANROTOR.Presentations
{
    /// <summary>
    /// A collection of Slide text styles, as well as other properties related to the theme.
    /// </summary>
    public sealed class SlideTextStylesheet : TextStylesheet
    {
        private Color backgroundColor = Colors.White;
        private Brush backgroundBrush;
        private SlidesBgPosition backgroundImagePosition;
        private Point backgroundImageOrigin = new Point(0.0, 0.0);
        private BitmapSource backgroundImage;
        private string backgroundImagePath = "";

        private SlideCaptionStyle showCaption = SlideCaptionStyle.All;

        /// <summary>
        /// Initializes a new instance of the <see cref="SlideTextStylesheet"/> class.
        /// </summary>
        public SlideTextStylesheet()
            : base()
        {
        }

        /// <summary>
        /// Gets or sets the <see cref="LANROTOR.Presentations.SlideTextStyle"/> with the specified name.
        /// </summary>
        public new SlideTextStyle this[SlideStyleNames name]
        {
            get
            {
                // A missing style is created under the enum's name and added to the sheet, so this
                // getter never returns null. Reading it also changes the collection.
                SlideTextStyle style = this[name.ToString()] as SlideTextStyle;
                if (style == null)
                {
                    style = new SlideTextStyle();
                    style.Name = name.ToString();
                    Add(style);
                }
                return style;
            }
            set
            {
                this[name.ToString()] = value;
            }
        }

        /// <summary>
        /// Gets or sets the background color.
        /// </summary>
        /// <value>The color of the background.</value>
        public Color BackgroundColor
        {
            get
            {
                return backgroundColor;
            }
            set
            {
                if (backgroundColor != value)
                {
                    backgroundColor = value;
                    OnPropertyChanged("BackgroundColor");
                }
            }
        }

        /// <summary>
        /// Gets or sets the background image origin.
        /// </summary>
        /// <value>The background image origin.</value>
        public Point BackgroundImageOrigin
        {
            get
            {
                return backgroundImageOrigin;
            }
            set
            {
                if (backgroundImageOrigin != value)
                {
                    backgroundImageOrigin = value;
                    OnPropertyChanged("BackgroundImageOrigin");
                }
            }
        }

        /// <summary>
        /// Gets or sets the background image path.
        /// </summary>
        /// <value>The background image path.</value>
        public string BackgroundImagePath
        {
            get
            {
                return backgroundImagePath;
            }
            set
            {
                // A path to a file that does not exist is stored as "", so BackgroundImagePath
                // holds either "" or a path that existed when it was set.
                if (!File.Exists(value))
                {
                    value = "";
                }

                if (backgroundImagePath != value)
                {
                    backgroundImagePath = value;
                    OnPropertyChanged("BackgroundImagePath");
                }
            }
        }

        /// <summary>
        /// Gets or sets the background image position.
        /// </summary>
        /// <value>The background image position.</value>
        public SlidesBgPosition BackgroundImagePosition
        {
            get
            {
                return backgroundImagePosition;
            }
            set
            {
                if (backgroundImagePosition != value)
                {
                    backgroundImagePosition = value;
                    OnPropertyChanged("BackgroundImagePosition");
                }
            }
        }

        /// <summary>
        /// Gets the background brush.
        /// </summary>
        /// <value>The background brush.</value>
        public Brush BackgroundBrush
        {
            get
            {
                if (backgroundBrush == null)
                {
                    // The brush is built lazily and frozen so it can be shared. It is reset to
                    // null whenever BackgroundColor changes.
                    backgroundBrush = new SolidColorBrush(backgroundColor);
                    backgroundBrush.Freeze();
                }
                return backgroundBrush;
            }
        }

        /// <summary>
        /// Gets the background image.
        /// </summary>
        /// <value>The background image.</value>
        public BitmapSource BackgroundImage
        {
            get
            {
                // A load that fails is logged and leaves the field null. The next read tries again
                // for as long as the file exists.
                if (backgroundImage == null && File.Exists(backgroundImagePath))
                {
                    try
                    {
                        backgroundImage = ImageSerializationUtilities.LoadBitmap(backgroundImagePath);
                    }
                    catch (Exception ex)
                    {
                        AppLog.WriteLine("SlideTextStylesheet.BackgroundImage: " + ex.Message);
                    }
                }
                return backgroundImage;
            }
        }

        /// <summary>
        /// Creates an instance of <see cref="LANROTOR.Presentations.SlideTextStylesheet"/>
        /// from a string representation.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>A instance of <see cref="LANROTOR.Presentations.SlideTextStylesheet"/>.</returns>
        public static SlideTextStylesheet PreLoad(string value)
        {
            SlideTextStylesheet result;
            // If parsing gives null, an empty stylesheet is returned instead, so callers never get
            // null.
            result = XmlObjectSerializer.ParseObject<SlideTextStylesheet>(value, null);
            if (result == null)
                result = new SlideTextStylesheet();
            return result;
        }

        /// <summary>
        /// Creates a string representation of the specified
        /// <see cref="LANROTOR.Presentations.SlideTextStylesheet"/>.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>A string representation.</returns>
        /// <remarks>
        /// This method is used by generated property save methods for serializing properties
        /// and should only be used only for this purpose. Do not call this method directly.
        /// </remarks>
        public static string PreSave(SlideTextStylesheet value)
        {
            return XmlObjectSerializer.WriteObject(value);
        }

        /// <summary>
        /// Creates an independent copy of an instance.
        /// </summary>
        /// <returns>A new instance identical to the current instance.</returns>
        public override TextStylesheet Clone()
        {
            SlideTextStylesheet result = new SlideTextStylesheet();
            CopyTo(result);
            return result;
        }

        /// <summary>
        /// Copies this instance to another instance.
        /// </summary>
        /// <param name="other">The other instance.</param>
        public override void CopyTo(TextStylesheet other)
        {
            base.CopyTo(other);

            // The name "from" refers to the target. Values are copied through the setters, so a
            // path to a file that is missing is stored as "" and change notifications are raised.
            if (other is SlideTextStylesheet)
            {
                SlideTextStylesheet from = (SlideTextStylesheet)other;
                from.BackgroundColor = BackgroundColor;
                from.BackgroundImageOrigin = BackgroundImageOrigin;
                from.BackgroundImagePath = BackgroundImagePath;
                from.BackgroundImagePosition = BackgroundImagePosition;
            }
        }

        /// <summary>
        /// Converts to printtextstylesheet.
        /// </summary>
        public PrintTextStylesheet ToPrintTextStylesheet()
        {
            PrintTextStylesheet result = new PrintTextStylesheet();
            // Every item is cast to SlideTextStyle, so any other style type in the collection
            // would throw here.
            foreach (SlideTextStyle textStyle in this)
            {
                PrintTextStyle printTextStyle = new PrintTextStyle();
                textStyle.CopyTo(printTextStyle);
                result.Add(printTextStyle);
            }
            return result;
        }

        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Changing the path drops the cached bitmap so the next read loads the new file.
                // Changing the color drops the frozen brush so it is rebuilt.
                case "BackgroundImagePath":
                    backgroundImage = null;
                    OnPropertyChanged("BackgroundImage");
                    break;

                case "BackgroundColor":
                    backgroundBrush = null;
                    OnPropertyChanged("BackgroundBrush");
                    break;
            }

            base.OnPropertyChanged(e);
        }

        protected override XmlAttributeCollection ToAttributes()
        {
            XmlAttributeCollection result = base.ToAttributes();
            // Values equal to their defaults are left out. These are white, the origin (0,0), an
            // empty path, Stretched and All. This assumes the default values above load back
            // unchanged.
            result.AddAttributeIf("BackgroundColor", DataUtilities.PreSaveColor(backgroundColor), !backgroundColor.Equals(Colors.White));
            result.AddAttributeIf("BackgroundImageOrigin", DataUtilities.PreSavePoint(backgroundImageOrigin), backgroundImageOrigin.X != 0.0 || backgroundImageOrigin.Y != 0.0);
            result.AddAttributeIf("BackgroundImagePath", backgroundImagePath, backgroundImagePath.Length > 0);
            result.AddAttributeIf("BackgroundImagePosition", backgroundImagePosition, backgroundImagePosition != SlidesBgPosition.Stretched);
            result.AddAttributeIf("SlideCaptionStyle", showCaption, showCaption != SlideCaptionStyle.All);
            return result;
        }

        protected override bool TryReadingAttribute(XmlAttribute attribute)
        {
            switch (attribute.Name)
            {
                case "BackgroundColor":
                    backgroundColor = DataUtilities.PreLoadColor(attribute.Value);
                    return true;

                case "BackgroundImageOrigin":
                    backgroundImageOrigin = DataUtilities.PreLoadPoint(attribute.Value);
                    return true;

                // Values read from XML bypass the setters. A path to a missing file is kept, no
                // change events fire, and any cached brush or image is not cleared.
                case "BackgroundImagePath":
                    backgroundImagePath = attribute.Value;
                    return true;

                case "BackgroundImagePosition":
                    return attribute.TryParseEnum(ref backgroundImagePosition);

                case "SlideCaptionStyle":
                    return attribute.TryParseEnum(ref showCaption);
            }
            return base.TryReadingAttribute(attribute);
        }

        protected override bool TryAppendingType(string typeName, object context, out IXmlObject newObject)
        {
            // A nested SlideTextStyle element is created and added to the sheet before its
            // attributes are read.
            if (typeName.Equals(typeof(SlideTextStyle).Name))
            {
                SlideTextStyle result = new SlideTextStyle();
                Add(result);
                newObject = result;
                return true;
            }
            return base.TryAppendingType(typeName, context, out newObject);
        }
    }
}
