using System.ComponentModel;

namespace RENVATRA.Documents
{
	/// <summary>
	/// Converts a ResponsorialIcon to and from its name as written ("P", "C", "II"); names are
	/// read without regard to case.
	/// </summary>
	public class ResponsorialIconTypeConverter : EnumConverter
	{
		public ResponsorialIconTypeConverter()
			: base(typeof(ResponsorialIcon))
		{
		}
	}
}
