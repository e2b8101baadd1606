using System;
using LANROTOR.HymnLicenseWebServices;
using Xunit;

namespace LANROTOR.Tests {
    // lanrotor (005), the start path: the licence server the program reports hymn usage to.
    public class LanrotorStartTests {
        [Fact]
        public void HymnLicenseServices_AddressComesFromSettingsAndPointsAtThisMachine() {
            var service = new HymnLicenseServices();
            var address = new Uri(service.Url);
            Assert.True(address.IsLoopback, service.Url);
            Assert.Equal("/services/2.0/hymnlicense.asmx", address.AbsolutePath);
        }
    }
}
