/*
 * Activation choices, five values; Internet, as zero, is the default.
 */
#region


#endregion

namespace LANROTOR.Dialogs.PropertySheets
{
	public enum ActivationOption
	{
		Internet,
		Phone,
		Later,
		Unneccessary,
		Unknown
	}
}
