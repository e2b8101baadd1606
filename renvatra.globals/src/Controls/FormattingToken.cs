/*
 * Empty placeholder type with no state or behaviour.
 */
using System.Windows.Controls;
using System.Windows;

namespace RENVATRA.Controls
{
	public class FormattingToken
	{
		public FormattingToken()
		{
		}
	}
}
