using System;
using System.IO;
using System.Windows;
using RENVATRA.Dialogs;
using RENVATRA.Documents;
using LANROTOR.Controls;
using LANROTOR.Data;
using AppUtilities = RENVATRA.AppUtilities;

namespace LANROTOR.Presentations.Serialization
{
    /// <summary>
    /// Provides convenient utilities for serializing presentations
    /// instances.
    /// </summary>
    public static class PresentationSerializationUtilities
    {
        #region Properties

        #region Static

        #region PlugInFileFilter

        /// <summary>
        /// Gets the supported plugin file filter object.
        /// </summary>
        public static FilterEntryCollection PlugInFileFilter
        {
            get
            {
                return new FilterEntryCollection
                       {
                           { "Microsoft PowerPoint 2007 Documents", new string[] { "pptx" } },
                           { "MediaShout 3.0 Documents", new string[] { "ssc" } }
                       };
            }
        }

        #endregion

        #endregion

        #endregion

        #region Methods

        #region Static

        #region SavePresentation(string, ServiceElementSlideTray[], SlideSettings, DocumentInfo)

        /// <summary>
        /// Saves a presentation to the disk in the specified file format.
        /// </summary>
        /// <param name="fileName">The output file.</param>
        /// <param name="trays">The array of slide trays to save.</param>
        /// <param name="slideSettings">The <see cref="SlideSettings"/> instance specifying required
        /// printing criteria.</param>
        /// <param name="documentInfo">Written to the document properties of the created file.</param>
        /// <returns><see langword="true"/> if successful; <see langword="false"/> otherwise.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="fileName"/> is <see langword="null"/>.</exception>
        public static bool SavePresentation(string fileName, ServiceElementSlideTray[] trays
                                            , SlideSettings slideSettings, DocumentInfo documentInfo)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");
            // The target is replaced only once the new content has been written in full, so a
            // failed save leaves an existing file untouched.
            string tempFileName = Path.GetTempFileName();

            // Matching is case-insensitive, so ".PPTX" and ".pptx" choose the same serializer.
            string ext = Path.GetExtension(fileName).ToLower();
            Stream stream = null;
            IPresentationSerializer serializer = null;
            
            try
            {
                stream = File.Create(tempFileName);
                // Only ".pptx" and ".ssc" have serializers, matching PlugInFileFilter.
                if (ext.Equals(".pptx"))
                    serializer = new PPTXSerializer(stream);
                else if (ext.Equals(".ssc"))
                    serializer = new SSCSerializer(stream);
                // Any exception from choosing or writing is shown to the user with the full
                // exception text and reported as false instead of thrown.
                serializer.WritePresentation(trays, slideSettings, documentInfo);
                stream.Close();
                File.Copy(tempFileName, fileName, true);
            }
            catch (Exception e)
            {
                MessageBox.Show("Error occurred during a conversion to this file format: " + fileName
                                + "\n" + e.ToString(), AppUtilities.AppTitle, MessageBoxButton.OK, MessageBoxImage.Stop);
                return false;
            }
            finally
            {
                // The stream is closed and the temporary file removed whether the write succeeded
                // or failed.
                if (stream != null)
                    stream.Close();
                File.Delete(tempFileName);
            }

            return true;
        }

        #endregion

        #endregion

        #endregion
    }
}
