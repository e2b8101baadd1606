using RENVATRA.Data;
using System;
using LANROTOR.Data.Packages;

namespace LANROTOR.Data
{
    /// <summary>
    /// Implements a class that indexes Copyrights inside a package.
    /// </summary>
    public class PackageCopyrightIndex : Index<IContentPackage, Copyright>
    {

    }
}
