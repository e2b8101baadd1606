using System;
using RENVATRA.IO.Packaging;
using DocumentFormat.OpenXml.Packaging;


namespace RENVATRA.IO.Packaging.OpenXml
{
    /// <summary>
    /// Specifies the OpenXml package validations that need to be performed.
    /// </summary>
    public class OpenXmlPackageValidationSettings
    {
        /// <summary>
        /// Specifies the customized event handler for any OpenXml Validation event.
        /// </summary>
        public event EventHandler<OpenXmlPackageValidationEventArgs> EventHandler
        {
            add 
            {
                this.valEventHandler += value;
            }
            remove
            {
                this.valEventHandler -= value;
            }
        }

        /// <summary>
        /// Returns the combined delegate, or null when nothing is subscribed, so callers must check
        /// before invoking.
        /// </summary>
        internal EventHandler<OpenXmlPackageValidationEventArgs> GetEventHandler()
        {
            return this.valEventHandler;
        }

        /// <summary>
        /// Initializes new instance of the OpenXmlPackageValidationSettings class.
        /// </summary>
        public OpenXmlPackageValidationSettings()
        {
        }

        private EventHandler<OpenXmlPackageValidationEventArgs> valEventHandler;        
    }
}
