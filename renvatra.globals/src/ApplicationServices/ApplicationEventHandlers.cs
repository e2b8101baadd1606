/*
 * Declares handler delegates for unhandled exceptions and for next-instance startup, each taking a
 * sender and its own args type.
 */
using System;
using System.Management;
using System.Windows.Forms;

namespace RENVATRA.ApplicationServices
{
    public delegate void UnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs e);

    public delegate void StartupNextInstanceEventHandler(object sender, StartupNextInstanceEventArgs e);
}
