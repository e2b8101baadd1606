/*
 * The recordset of Location records for a user module. It passes the base class the names of the
 * data fields, leaving out the id and the created and modified fields.
 */
#region Using Directives

using System;

using RENVATRA;
using RENVATRA.Data;

#endregion

namespace LANROTOR.Data
{
    public sealed class Locations : ModuleRecordsetBase<Location, Locations>
    {
        public Locations(UserModule user)
            : base(user, new String[] { "name", "lectionaryID", "attendanceBracket", "weeklyTimes", "weeklyLiturgyID", "adventDay", "adventTimes", "adventLiturgyID", "lentenDay", "lentenTimes", "lentenLiturgyID", "serviceSettings" })
        { }
    }
}
