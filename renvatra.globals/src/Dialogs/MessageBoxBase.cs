/*
 * Base class for message-box dialogs built on DialogBase. The static constructor overrides the
 * default style key so that a theme style keyed to MessageBoxBase is applied. MessageBoxImage is a
 * dependency property that defaults to Asterisk, and subclasses such as ForbiddableMessageBox can
 * set it.
 */
using System.Windows;

namespace RENVATRA.Dialogs
{
	public class MessageBoxBase : DialogBase
	{
		static MessageBoxBase()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(MessageBoxBase), new FrameworkPropertyMetadata(typeof(MessageBoxBase)));
		}

		#region Dependency Properties

		public static readonly DependencyProperty MessageBoxImageProperty
		  = DependencyProperty.Register(
		  "MessageBoxImage",
		  typeof(MessageBoxImage),
		  typeof(MessageBoxBase),
		  new FrameworkPropertyMetadata(MessageBoxImage.Asterisk));

		#endregion Dependency Properties

		#region Public Properties

		public MessageBoxImage MessageBoxImage
		{
			get
			{
				return (MessageBoxImage)GetValue(MessageBoxImageProperty);
			}
			set
			{
				SetValue(MessageBoxImageProperty, value);
			}
		}

		#endregion
	}
}
