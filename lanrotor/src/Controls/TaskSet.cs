/*
 * A list of task icons that also carries a caption and a stored RemoveWhenLeave flag. It adds a
 * lookup that tells whether any icon in the list wraps a given task.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LANROTOR.Data;
using LANROTOR.Tasks;

namespace LANROTOR.Controls
{
    /// <summary>
    /// Holds a captioned list of task icons.
    /// </summary>
    public class TaskSet : List<TaskIcon>
    {
        #region Constructors
        public TaskSet()
            : base()
        {
        }

        /// <summary>
        /// The base list starts empty, and only the caption is set.
        /// </summary>
        public TaskSet(string caption)
        {
            this.Caption = caption;
        }
        #endregion


        #region Properties
        public bool RemoveWhenLeave
        {
            get { return removeWhenLeave; }
            set { removeWhenLeave = value; }
        }

        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }
        #endregion


        #region Members
        private string caption;
        private bool removeWhenLeave;
        #endregion


        #region Methods
        /// <summary>
        /// Scans the icons in list order and returns at the first one whose Task equals the
        /// argument by its Equals method. An empty set gives false.
        /// </summary>
        public bool Contains(TaskBase taskBase)
        {
            foreach (TaskIcon taskIcon in this)
            {
                if (taskIcon.Task.Equals(taskBase))
                    return true;
            }

            return false;
        }
        #endregion
    }
}
