/*
 * Defines two contracts. One is a live document node that extends IXamlProvider, packages its
 * content using a formatting token and raises an event when that content changes; the other is a
 * single has-changes flag.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Forms;
using RENVATRA.Documents;

namespace RENVATRA.Controls
{
    public interface ILiveDocumentNode : IXamlProvider
    {
        XdmlPackage ToXamlPackage(FormattingToken token);
        event EventHandler XamlChanged;
    }

    public interface ICanHasChanges
    {
        bool HasChanges { get; }
    }
}
