using LANROTOR.UnlockWebServices;
using Xunit;

namespace LANROTOR.Tests {
    // lanrotor (005), the start path: whether the activation wizard must run (App.RequiresActivation
    // asks StartupChecks with the preferences' edition and customer number).
    public class LanrotorStartTests {
        [Fact]
        public void RequiresActivation_UntilAnEditionIsRecordedWithAWellFormedCustomerNumber() {
            Assert.False(StartupChecks.RequiresActivation(LANROTOREdition2.Congregation, "12345678"));
            // A refused activation leaves the edition Unknown, whatever number was typed.
            Assert.True(StartupChecks.RequiresActivation(LANROTOREdition2.Unknown, "12345678"));
            Assert.True(StartupChecks.RequiresActivation(LANROTOREdition2.Congregation, null));
        }
    }
}
