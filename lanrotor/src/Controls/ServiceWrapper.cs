using System;
using System.Windows.Media;

namespace LANROTOR.Controls
{
    /// <summary>
    /// Defines a wrapper class around <see cref="Data.Service"/>
    /// for easier data binding of <see cref="Data.Service"/> instances.
    /// </summary>
    public class ServiceWrapper
    {
        #region Fields
        #region Private

        private Brush colorBrush;
        private string dateText;
        private string name;
        private Data.Service service;

        #endregion
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="ServiceWrapper"/>.
        /// </summary>
        /// <param name="service">The service instance to bind to.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="service"/>
        /// is <see langword="null"/>.</exception>
        public ServiceWrapper(Data.Service service)
        {
            // Fails early so the list never shows a row without a service behind it.
            if (service == null)
                throw new ArgumentNullException("service");
            this.service = service;
            name = service.Name;
            // Date text is fixed at construction; "MMM d" gives, for example, "Dec 24" with no
            // year, so services a year apart share the same text.
            dateText = service.Date.ToString("MMM d");
            // Assumes HolidayInstance is set; only the colour may be null.
            Data.LiturgicalColor liturgicalColor = service.HolidayInstance.Color;
            // A missing liturgical colour still gets a brush, so the swatch keeps its size and
            // stays invisible.
            colorBrush = liturgicalColor == null
                         ? Brushes.Transparent
                         : new SolidColorBrush(liturgicalColor.color);   
        }

        #endregion
        
        #region Properties
        #region Custom
        #region ColorBrush

        /// <summary>
        /// Gets the brush for the <see cref="LiturgicalColor"/> of
        /// this <see cref="Service"/>.
        /// </summary>
        public Brush ColorBrush
        {
            get { return colorBrush; }
        }
        #endregion
        #region DateText

        /// <summary>
        /// Gets the date text to display in lists for this service.
        /// </summary>
        public string DateText
        {
            get { return dateText; }
        }

        #endregion
        #region Name

        /// <summary>
        /// Gets the name of the bound service.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        #endregion
        #region Service

        /// <summary>
        /// Gets the service instance backing this instance.
        /// </summary>
        public Data.Service Service
        {
            get { return service; }
        }

        #endregion
        #endregion
        #endregion
    }
}
