using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LANROTOR.Controls
{
    /// <summary>
    /// Interaction logic for CopyrightsList.xaml
    /// </summary>
    public partial class CopyrightsList : UserControl
    {
        public CopyrightsList()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// True to match the XAML, where the stanzas column is declared and so shown at start.
        /// </summary>
        private bool showStanzas = true;

        public event RENVATRA.ValueChangedEventHandler<LANROTOR.Data.Copyright> SelectionChanged;

        LANROTOR.Data.CopyrightCollection copyrights;
        public LANROTOR.Data.CopyrightCollection Copyrights
        {
            get
            {
                return copyrights;
            }
            set
            {
                // write
                copyrights = value;
                // clear
                list.Items.Clear();
                // A null collection clears the list and leaves it empty.
                if (value != null)
                {
                    // write
                    for (int i = 0; i < value.Count; i++)
                    {
                        list.Items.Add(value[i]);
                    }
                }
                LANROTOR.Data.Copyright selectedCopyright = null;
                // if the collection is not empty
                if ((value != null) && (value.Count > 0))
                {
                    // select the first item
                    selectedCopyright = value[0];
                }
                SelectedCopyright = selectedCopyright;
            }
        }

        LANROTOR.Data.Copyright selectedCopyright;
        /// <summary>
        /// Gets or sets the selected <see cref="LANROTOR.Data.Copyright"/>.
        /// </summary>
        /// <value>A <see cref="LANROTOR.Data.Copyright"/> value.</value>
        public LANROTOR.Data.Copyright SelectedCopyright
        {
            get { return selectedCopyright; }
            // Only the list is set; the field changes in list_SelectionChanged, which also raises
            // SelectionChanged.
            set { this.list.SelectedItem = value; }
        }

        /// <summary>
        /// Gets or sets whether the stanzas column should be shown.
        /// </summary>
        /// <value>A <see cref="Boolean"/> value.</value>
        public bool ShowStanzas
        {
            get { return showStanzas; }
            set
            {
                if (showStanzas != value)
                {
                    showStanzas = value;
                    if (value)
                    {
                        gridView.Columns.Insert(1, gvcStanzas);
                    }
                    else
                    {
                        gridView.Columns.Remove(gvcStanzas);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a new copyright.
        /// </summary>
        /// <param name="copyright">A <see cref="LANROTOR.Data.Copyright"/> instance.</param>
        public void Add(LANROTOR.Data.Copyright copyright)
        {
            // if the collection is not yet instantiated
            if (copyrights == null)
            {
                // never mind
                return;
            }
            // Duplicates are ignored so the list and the collection stay one-to-one.
            if (!copyrights.Contains(copyright))
            {
                copyrights.Add(copyright);
                list.Items.Add(copyright);
            }
        }

        /// <summary>
        /// Removes an existing copyright.
        /// </summary>
        /// <param name="copyright">A <see cref="LANROTOR.Data.Copyright"/> instance.</param>
        public void Remove(LANROTOR.Data.Copyright copyright)
        {
            // if the collection is not yet instantiated
            if (copyrights == null)
            {
                // never mind
                return;
            }
            if (copyrights.Contains(copyright))
            {
                copyrights.Remove(copyright);
                int index = list.Items.IndexOf(copyright);
                if (index >= 0)
                {
                    list.Items.RemoveAt(index);
                    if (index > 0)
                    {
                        // The item before the removed one is selected, or the new first item when
                        // the first was removed.
                        list.SelectedIndex = index - 1;
                    }
                    else if (list.Items.Count > 0)
                    {
                        list.SelectedIndex = index;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the selectionChanged of the list control.
        /// </summary>
        void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LANROTOR.Data.Copyright newCopyright = list.SelectedItem as LANROTOR.Data.Copyright;
            // The old value is captured before the field is overwritten so listeners get both.
            RENVATRA.ValueChangedEventArgs<LANROTOR.Data.Copyright> copyrightArgs = new RENVATRA.ValueChangedEventArgs<LANROTOR.Data.Copyright>(this.selectedCopyright, newCopyright);
            selectedCopyright = newCopyright;
            this.OnSelectionChanged(copyrightArgs);
        }

        #region Private Methods (1) 

        private void OnSelectionChanged(RENVATRA.ValueChangedEventArgs<LANROTOR.Data.Copyright> e)
        {
            this.SelectionChanged?.Invoke(this, e);
        }

        #endregion Private Methods 
    }
}
