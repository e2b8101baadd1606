using System;

namespace RENVATRA.Controls
{
	/// <summary>
	/// Delegate type for methods that execute in a loop and report progress
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	public delegate void ProgressedMethod(object sender, ProgressedMethodArgs e);
}
