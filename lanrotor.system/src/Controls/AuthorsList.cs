/*
 * Shows an AuthorCollection in a list control and reports selection changes as pairs of old and
 * new Author. Assigning Authors refills the list and selects the first author. Add and Remove edit
 * both the collection and the list items, so the two stay in the same order. The selectedAuthor
 * field changes only in list_SelectionChanged, which builds the event arguments from the previous
 * value before overwriting it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using RENVATRA;
using LANROTOR.Data;


namespace LANROTOR.Controls
{
    public partial class AuthorsList: UserControl
    {
        public AuthorsList()
        {
            InitializeComponent();
        }

        AuthorCollection authors;
        Author selectedAuthor;

        /// <summary>
        /// Backing delegate for SelectionChanged. The add and remove accessors combine into it
        /// directly, and OnSelectionChanged invokes it.
        /// </summary>
        ValueChangedEventHandler<Author> selectionChangedHandler;
        public event ValueChangedEventHandler<Author> SelectionChanged
        {
            add { selectionChangedHandler = (ValueChangedEventHandler<Author>)Delegate.Combine(selectionChangedHandler, value); }
            remove { selectionChangedHandler = (ValueChangedEventHandler<Author>)Delegate.Remove(selectionChangedHandler, value); }
        }

        public AuthorCollection Authors
        {
            get { return authors; }
            set
            {
                authors = value;
                list.Items.Clear();
                if (value != null)
                    for(int i = 0; i < value.Count; i++)
                        list.Items.Add(value[i]);
                // A null or empty collection selects nothing; otherwise the first author is
                // selected. The selection is set on the list, not on the field.
                SelectedAuthor = value != null && value.Count > 0 ? value[0] : null;
            }
        }

        public Author SelectedAuthor
        {
            get { return selectedAuthor; }
            // Only moves the list's selection. The field returned by the getter follows once
            // list_SelectionChanged runs.
            set { list.SelectedItem = value; }
        }

        bool showStanzas = true;
        public bool ShowStanzas
        {
            get { return showStanzas; }
            set
            {
                if (showStanzas != value)
                {
                    showStanzas = value;
                   
                    // The stanzas column goes back in at index 1, so it sits second among the
                    // grid's columns.
                    if (value)
                        gridView.Columns.Insert(1, gvcStanzas);
                    else gridView.Columns.Remove(gvcStanzas);
                }
            }
        }

        public void Add(Author author)
        {
            // Without a collection there is nothing to keep in step, so Add and Remove do nothing.
            if (authors == null) return;

            // A duplicate author is ignored and not added to the list twice.
            if (!authors.Contains(author))
            {
                authors.Add(author);
                list.Items.Add(author);
            }
        }

        public void Remove(Author author)
        {
            if (authors == null) return;

            if (authors.Contains(author))
            {
                authors.Remove(author);

                int end = list.Items.IndexOf(author);
                if (end >= 0)
                {
                    list.Items.RemoveAt(end);
                    // Selection moves to the previous item: removing index 3 selects index 2.
                    // Removing index 0 selects the new first item, if any remain.
                    if (end > 0)
                        list.SelectedIndex = end - 1;
                    else if (list.Items.Count > 0) list.SelectedIndex = end;
                }
            }
        }

        private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Author newValue = list.SelectedItem as Author;
            // The old value is captured here, before the field is overwritten on the next line.
            ValueChangedEventArgs<Author> arg = new ValueChangedEventArgs<Author>(
                selectedAuthor, newValue);
            selectedAuthor = newValue;
            OnSelectionChanged(arg);
        }

        private void OnSelectionChanged(ValueChangedEventArgs<Author> e)
        {
            if (selectionChangedHandler != null) selectionChangedHandler(this, e);
        }
    }
}
