/*
 * Supplies this program's application description by overriding the base application class. Each
 * call to GetApplicationDescription returns a new LanrotorApplicationDescription.
 */
using LANROTOR.Tasks;
using System.Windows;
using LANROTOR.Data;
using System.Web.Services;
using RENVATRA.Controls;
using System.Web.Services.Protocols;
using RENVATRA;
using RENVATRA.ApplicationServices;

namespace LANROTOR.ApplicationServices
{
    /// <summary>
    /// Completely describes a Lutheran Service Builder application.
    /// </summary>
    public class LanrotorApplication : RenvatraApplication
    {
        #region RenvatraApplication

        public override ApplicationDescription GetApplicationDescription()
        {
            // A fresh description is built on every call; none is cached here.
            return new LanrotorApplicationDescription();
        }

        #endregion
    }
}
