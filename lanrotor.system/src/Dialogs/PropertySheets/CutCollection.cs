using System.Collections.Generic;

namespace LANROTOR.Dialogs.PropertySheets
{
    /// <summary>
    /// The cuts of a music image; Sort orders them by row.
    /// </summary>
    public class CutCollection : List<Cut>
    {
        public void Add(int y, CutType type)
        {
            Add(new Cut { y = y, type = type });
        }
    }
}
