/*
 * Six slide layouts; Title, listed first, is the zero default.
 */
#region

using System.Windows;

#endregion

namespace LANROTOR.Presentations
{
	public enum SlideLayout
	{
		Title,
		Heading,
		Rubric,
		ContentWithCaption,
		Content,
		Blank,
	}
}
