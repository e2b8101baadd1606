/*
 * Progress indicator contract: a label, a value counted against a maximum, visibility, and a
 * read-only cancel flag.
 */
using System;

namespace RENVATRA.Controls
{
    public interface IProgress
    {
        string Label { get; set; }
        double Maximum { get; set; }
        double Value { get; set; }
        bool IsVisible { get; set; }
        bool UserCancelled { get; }
    }
}
