/*
 * Contract for writing one presentation from element slide trays, slide settings and document
 * info.
 */
#region

using RENVATRA.Documents;
using LANROTOR.Controls;
using LANROTOR.Data;

#endregion

namespace LANROTOR.Presentations.Serialization
{
	public interface IPresentationSerializer
	{
		void WritePresentation(
			ServiceElementSlideTray[] trays,
			SlideSettings slideSettings,
			DocumentInfo documentInfo);
	}
}
