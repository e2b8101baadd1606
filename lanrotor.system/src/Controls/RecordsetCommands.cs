namespace LANROTOR.Controls
{
    #region Using Directives
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    #endregion

    /// <summary>
    /// Enlists all the default commands specified for <see cref="RecordsetEditor"/> as <see cref="RoutedCommand"/> objects.
    /// </summary>
    public static class RecordsetCommands
    {
        #region Private Static Fields
        /// <summary>
        /// Each command is created once for the type and shared, so bindings anywhere in the
        /// application compare against the same instance. The text is what menus show; the name
        /// identifies the command.
        /// </summary>
        private static RoutedUICommand NewRecordCommand = new RoutedUICommand("New Record", "NewRecord", typeof(RecordsetCommands));
        private static RoutedUICommand DeleteRecordCommand = new RoutedUICommand("Delete Record", "DeleteRecord", typeof(RecordsetCommands));
        private static RoutedUICommand DuplicateRecordCommand = new RoutedUICommand("Duplicate Record", "DuplicateRecord", typeof(RecordsetCommands));
        /// <summary>
        /// The trailing ellipsis in the text marks a command that asks for more input before
        /// acting.
        /// </summary>
        private static RoutedUICommand NewCategoryCommand = new RoutedUICommand("New Category...", "NewCategory", typeof(RecordsetCommands));
        private static RoutedUICommand DeleteCategoryCommand = new RoutedUICommand("Delete Category", "DeleteCategory", typeof(RecordsetCommands));
        #endregion
        #region Public Static Properties
        /// <summary>
        /// The command to add a new record.
        /// </summary>
        public static RoutedUICommand NewRecord
        {
            get
            {
                // Returns the shared instance rather than a new command, so a CommandBinding set
                // up for this property matches commands raised from any control.
                return NewRecordCommand;
            }
        }
        /// <summary>
        /// The command to delete a record.
        /// </summary>
        public static RoutedUICommand DeleteRecord
        {
            get
            {
                return DeleteRecordCommand;
            }
        }
        /// <summary>
        /// The command to duplicate a selected record.
        /// </summary>
        public static RoutedUICommand DuplicateRecord
        {
            get
            {
                return DuplicateRecordCommand;
            }
        }
        /// <summary>
        /// The command to add a new category.
        /// </summary>
        public static RoutedUICommand NewCategory
        {
            get
            {
                return NewCategoryCommand;
            }
        }
        /// <summary>
        /// The commaind to delete a category.
        /// </summary>
        public static RoutedUICommand DeleteCategory
        {
            get
            {
                return DeleteCategoryCommand;
            }
        }
        #endregion
    }
}
