using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Extensions = System.Windows._SystemWindowsExtensions;

namespace LANROTOR.Controls
{
    /// <summary>
    /// Interaction logic for ServicesList.xaml
    /// </summary>
    public partial class ServicesList : ListView
    {
        #region Events
        #region Click Event

        /// <summary>
        /// Raised only for a mouse-up that lands inside a row holding a ServiceWrapper; clicks on
        /// headers or empty space never raise it.
        /// </summary>
        public event ServiceListClickEventHandler Click;

        #endregion

        #endregion

        #region Fields
        #region Private

        /// <summary>
        /// The list as handed in, nulls included; the displayed Items hold only wrappers for the
        /// non-null entries.
        /// </summary>
        private List<Data.Service> services;

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of <see cref="ServicesList"/>.
        /// </summary>
        public ServicesList()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties
        #region Custom

        /// <summary>
        /// Gets or sets the services list backing this instance.
        /// </summary>
        public List<Data.Service> Services
        {
            get { return services; }
            set
            {
                // The list is stored before Items are rebuilt, so the getter returns the caller's
                // own list even when some entries are skipped.
                services = value;
                
                // Items are rebuilt from scratch on every set; changing the list afterwards does
                // not update the view until Services is assigned again.
                Items.Clear();
                // A null list leaves the view empty rather than throwing; null entries are skipped
                // because ServiceWrapper rejects null.
                if (value != null)
                    foreach (Data.Service service in value)
                        if (service != null)
                            Items.Add(new ServiceWrapper(service));
            }
        }

        #endregion
        #endregion

        #region Overrides

        /// <summary>
        /// Respond to the OnMouseUp event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            // OriginalSource is the innermost element hit, such as the TextBlock or colour
            // Rectangle, so the row is found by walking up the visual tree.
            ListViewItem listViewItem =
                Extensions.FindVisualParent<ListViewItem>((System.Windows.DependencyObject)e.OriginalSource);
            // Content is the ServiceWrapper added by the Services setter, and the event carries
            // its underlying service.
            ServiceWrapper wrapper = listViewItem == null ? null : listViewItem.Content as ServiceWrapper;
            if ((wrapper != null) && (Click != null))
                Click(this, new ServiceListClickEventArgs(wrapper.Service));
        }

        #endregion
    }

    #region ServiceListClickEventArgs

    /// <summary>
    /// Provides data arguments for the <see cref="ServicesList.Click"/> event.
    /// </summary>
    public class ServiceListClickEventArgs : EventArgs
    {
        #region Fields
        #region Private

        private Data.Service service;

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of <see cref="ServiceListClickEventArgs"/>.
        /// </summary>
        public ServiceListClickEventArgs(Data.Service service)
        {
            this.service = service;
        }

        #endregion

        #region Properties
        #region Custom
        #region Service

        /// <summary>
        /// Gets the service that was clicked on in this event.
        /// </summary>
        public Data.Service Service
        {
            get { return service; }
        }

        #endregion
        #endregion
        #endregion
    }

    #endregion
}
