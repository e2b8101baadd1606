/*
 * Holds a table name and a list of command strings for it. ReadCommands splits text into commands
 * and replaces the list, CommandsText joins the list back one command per line, and HasChanges is
 * true once any command is held. TableName raises a property change only when the value differs.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RENVATRA.Data.Migration
    {
    public sealed class dTable : XmlObjectBase
        {
        #region const/constr/props

        private const char COMMAND_SEPARATOR = ';';
        private string tableName = "";

        public dTable()
            {
            Commands = new List<string>();
            }

        #region TableName

        public string TableName
            {
            get
                {
                return tableName;
                }
            set
                {
                // Setting the same name again raises no change notification.
                if (tableName != value)
                    {
                    tableName = value;
                    OnPropertyChanged("TableName");
                    }
                }
            }
        #endregion

        public string CommandsText
            {
            // Commands keep their trailing separator, so "a;" and "b;" give "a;" and "b;" on
            // separate lines, each ending in a newline.
            get
                {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < Commands.Count; i++)
                    sb.AppendLine(Commands[i]);
                return sb.ToString();
                }
            }

        #region Commands

        /// <summary>
        /// The setter is private, but the list itself can still be edited by callers.
        /// </summary>
        public List<string> Commands
            {
            get;
            private set;
            }
        #endregion

        public bool HasChanges
            {
            get
                {
                return Commands.Count > 0;
                }
            }

        #endregion

        #region methods
        /// <summary>
        /// Example: "a; b 'x;y'; c" gives "a;", " b 'x;y';" and " c". Leading spaces stay, and a
        /// null argument throws on the first Length read.
        /// </summary>
        public void ReadCommands(string commandText)
            {
            List<string> commands = new List<string>();

            int start = 0;
            int i = 0;
            bool quote = false;

            for (; i < commandText.Length; i++)
                {
                char c = commandText[i];
                // Each single quote flips the flag, so a doubled quote inside a string flips it
                // twice and leaves it unchanged.
                if (c.Equals('\''))
                    quote = !quote;
                if (commandText[i].Equals(COMMAND_SEPARATOR) && !quote)
                    {
                    // The substring includes the separator itself.
                    commands.Add(commandText.Substring(start, i + 1 - start));
                    start = i + 1;
                    }
                }
            // Replaces earlier commands; text after the last separator is the last command
            // unless it is blank.
            if (start < commandText.Length && commandText.Substring(start).Trim().Length > 0)
                commands.Add(commandText.Substring(start));
            Commands = commands;
            }
        }
    #endregion
    }
