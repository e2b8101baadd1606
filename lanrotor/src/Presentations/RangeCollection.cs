using System;
using System.Collections.Generic;

namespace LANROTOR.Presentations
{
    /// <summary>
    /// Organizes descriptive <see cref="Presentations.IRange"/>
    /// instances for a specific <see cref="Document"/>.
    /// </summary>
    public class RangeCollection : List<IRange>, IDisposable
    {
        #region Members

        #region IDisposable Members

        /// <summary>
        /// Performs garbage collection on disposable items of this collection.
        /// </summary>
        public void Dispose()
        {
            // Always removes index 0, so each item is disposed and dropped once and the collection
            // ends empty; null entries are only removed.
            while (Count > 0)
            {
                IDisposable disp = this[0];
                if (disp != null)
                    disp.Dispose();
                RemoveAt(0);
            }
        }

        #endregion

        #endregion

        #region Properties

        #region Custom

        #region TotalHeight

        /// <summary>
        /// The total height (in inches) of all ranges.
        /// </summary>
        public double TotalHeight
        {
            get
            {
                double totalHeight = 0;
                // Sum of item heights; an empty collection gives 0.
                for (int index = 0; index < Count; index++)
                    totalHeight += this[index].Height;
                return totalHeight;
            }
        }

        #endregion

        #endregion

        #endregion
    }
}
