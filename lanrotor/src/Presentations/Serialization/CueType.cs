/*
 * Cue kinds with fixed integer values; the numbering skips 3, 4 and 7.
 */
#region

using RENVATRA.Documents;
using LANROTOR.Data;

#endregion

namespace LANROTOR.Presentations.Serialization
{
	internal enum CueType
	{
		Text = 0,
		Scripture = 1,
		Graphic = 2,
		Song = 5,
		Comment = 6,
		Flash = 8,
	}
}
