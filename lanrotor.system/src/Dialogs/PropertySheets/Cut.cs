using System;

namespace LANROTOR.Dialogs.PropertySheets
{
    /// <summary>
    /// A horizontal cut through a music image at pixel row y; the slice below it, down to the
    /// next cut, is music or text. Cuts compare by row, so a sorted collection runs top to bottom;
    /// equality stays by reference, so a clone is a separate cut.
    /// </summary>
    public class Cut : IComparable<Cut>
    {
        public int y;
        public CutType type;

        public Cut Clone()
        {
            return new Cut { y = this.y, type = this.type };
        }

        public int CompareTo(Cut other)
        {
            return other == null ? 1 : this.y.CompareTo(other.y);
        }
    }
}
