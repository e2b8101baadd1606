using System;
using LANROTOR.HymnLicenseWebServices;
using LANROTOR.UnlockWebServices;
using Xunit;

namespace LANROTOR.Tests {
    // lanrotor (005), the start path: whether the activation wizard must run, and the licence
    // server the program reports hymn usage to.
    public class LanrotorStartTests {
        [Fact]
        public void RequiresActivation_NotAfterAnActivatedEditionWithAValidCustomerNumber() {
            Assert.False(StartupChecks.RequiresActivation(LANROTOREdition2.Congregation, "12345678"));
        }

        [Fact]
        public void RequiresActivation_StaysRequiredWhenTheServerRefusedTheEdition() {
            // A refused activation leaves the edition Unknown, whatever number was typed.
            Assert.True(StartupChecks.RequiresActivation(LANROTOREdition2.Unknown, "12345678"));
        }

        [Fact]
        public void RequiresActivation_StaysRequiredWithoutACustomerNumber() {
            Assert.True(StartupChecks.RequiresActivation(LANROTOREdition2.Congregation, null));
        }

        [Fact]
        public void HymnLicenseServices_AddressComesFromSettingsAndPointsAtThisMachine() {
            var service = new HymnLicenseServices();
            var address = new Uri(service.Url);
            Assert.True(address.IsLoopback, service.Url);
            Assert.Equal("/services/2.0/hymnlicense.asmx", address.AbsolutePath);
        }
    }
}
