/*
 * Lets a TextBox take keyboard focus even when the base focus handling throws a
 * NullReferenceException. In that case the handler reads TextBoxBase's private text editor and
 * that editor's selection through reflection, then calls RefreshCaret and UpdateCaretAndHighlight
 * on the selection so the caret and highlight are redrawn.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;
using System.Windows.Controls.Primitives;

namespace RENVATRA.Controls
{
    /// <summary>
    /// Workaround for TextBox bug. Sometimes when a TextBox gets focus, a NullReferenceException is thrown.
    /// </summary>
    public class SafeTextBox : TextBox
    {
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            try
            {
                base.OnGotKeyboardFocus(e);
            }
            catch (NullReferenceException)
            {
                // The NullReferenceException is not rethrown; focus handling ends with these
                // reflective calls instead.
                object textEditor = typeof(TextBoxBase).InvokeMember("_textEditor", BindingFlags.Instance | BindingFlags.GetField | BindingFlags.NonPublic, null, this, null);
                object textSelection = textEditor.GetType().InvokeMember("_selection", BindingFlags.Instance | BindingFlags.GetField | BindingFlags.NonPublic, null, textEditor, null);
                // ITextSelection is not a public type, so it is loaded by its assembly-qualified
                // name and its members are invoked through reflection.
                Type textSelectionType = Type.GetType("System.Windows.Documents.ITextSelection, PresentationFramework, Version=3.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
                textSelectionType.InvokeMember("RefreshCaret", BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.Public, null, textSelection, null);
                textSelectionType.InvokeMember("UpdateCaretAndHighlight", BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.Public, null, textSelection, null);
            }
        }
    }
}
