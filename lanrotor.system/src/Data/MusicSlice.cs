/*
 * Holds one slice of a music image: the bitmap, an IsFixed flag that MusicSliceCollection treats
 * as the start of a new system, and the Id of the stanza the slice belongs to, which is Guid.Empty
 * until set.
 */
using System.Windows.Media.Imaging;
using RENVATRA;
using static RENVATRA.AppUtilities;
using Guid=System.Guid;
using RENVATRA.Imaging;
using LANROTOR.Data.Formats;
using RENVATRA.Documents;



namespace LANROTOR.Data
{
    public sealed class MusicSlice
    {

        private BitmapSource bitmap;

        private bool isFixed;

        private Guid stanzaID = Guid.Empty;

        public BitmapSource Bitmap
        {
            get { return bitmap; }
            set { bitmap = value; }
        }

        public bool IsFixed
        {
            get { return isFixed; }
            set { isFixed = value; }
        }

        public Guid StanzaID
        {
            get { return stanzaID; }
            set { stanzaID = value; }
        }
    }
}
