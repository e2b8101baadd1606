using RENVATRA;
using LANROTOR.UnlockWebServices;

namespace LANROTOR
{
	/// <summary>
	/// The start's decisions that need no window: App.RequiresActivation asks this with the
	/// preferences' edition and customer number.
	/// </summary>
	public static class StartupChecks
	{
		/// <summary>
		/// Activation is needed either when no edition is recorded (also what a refused activation
		/// leaves) or when the customer number fails the format check.
		/// </summary>
		public static bool RequiresActivation(LANROTOREdition2 edition, string customerNumber)
		{
			return edition == LANROTOREdition2.Unknown || !StringUtilities.IsCustomerNumberValid(customerNumber);
		}
	}
}
