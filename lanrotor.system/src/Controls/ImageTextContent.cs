/*
 * Holds a caption string paired with an image source; the constructors and properties only store
 * and return these two values.
 */
using System.Windows.Media;
using System.Xml.Serialization;
using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.Documents;
using LANROTOR.Documents;

namespace LANROTOR.Controls
{
    public class ImageTextContent
    {
        /// <summary>
        /// Starts as an empty string, so Text is not null when the parameterless constructor is
        /// used.
        /// </summary>
        private string text = "";
        private ImageSource image;
        public ImageTextContent() { }

        public ImageTextContent(string text, ImageSource image)
        {
            this.text = text;
            this.image = image;
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public ImageSource Image
        {
            get { return image; }
            set { image = value; }
        }
    }
}
