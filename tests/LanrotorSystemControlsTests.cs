using System;
using LANROTOR.UnlockWebServices;
using Xunit;

namespace LANROTOR.Tests {
    // lanrotor.system: the activation web service client and the dialogs' own logic.
    public class LanrotorSystemControlsTests {
        [Fact]
        public void UnlockServices_AddressComesFromSettingsAndPointsAtThisMachine() {
            var services = new UnlockServices2();
            var address = new Uri(services.Url);
            Assert.True(address.IsLoopback, services.Url);
            Assert.Equal("/services/2.0/unlock.asmx", address.AbsolutePath);
        }
    }
}
