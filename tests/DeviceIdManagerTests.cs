using System;
using System.IO;
using AutoMate.Plugins.Crm.Core;
using AutoMate.Stubs;
using Xunit;

namespace AutoMate.Plugins.Crm.Tests
{
    [Collection("DefaultWebProxy")]
    public class DeviceIdManagerTests : IDisposable
    {
        private readonly LiveIdDeviceService service = new LiveIdDeviceService();
        /// <summary>
        /// A fresh temp path per test instance; the constructor points XDG_DATA_HOME at it and
        /// Dispose deletes it if anything was written.
        /// </summary>
        private readonly string profile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public DeviceIdManagerTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", profile);
            DeviceIdManager.RegistrationUri = service.Uri;
        }

        public void Dispose()
        {
            service.Dispose();
            if (Directory.Exists(profile))
                Directory.Delete(profile, true);
        }

        [Fact]
        public void ADeviceIsRegisteredOnceThenLoaded()
        {
            var first = DeviceIdManager.LoadOrRegisterDevice();
            var second = DeviceIdManager.LoadOrRegisterDevice();

            // The second call must load the stored device: the service sees one registration, and
            // both results carry the same non-empty credentials.
            Assert.Equal(1, service.Registrations);
            Assert.Equal(first.UserName.UserName, second.UserName.UserName);
            Assert.Equal(first.UserName.Password, second.UserName.Password);
            Assert.False(string.IsNullOrEmpty(second.UserName.Password));
        }

        [Fact]
        public void ARefusalNamesTheServicesErrorCode()
        {
            service.RefuseWith = (int)DeviceRegistrationErrorCode.InvalidCharactersInCredentials;
            var error = Assert.Throws<DeviceRegistrationFailedException>(() => DeviceIdManager.LoadOrRegisterDevice());
            Assert.Equal(DeviceRegistrationErrorCode.InvalidCharactersInCredentials, error.RegistrationErrorCode);

            // A refusal code that maps to no specific member is expected to surface as Unknown
            // rather than as a different error.
            service.RefuseWith = 99;
            error = Assert.Throws<DeviceRegistrationFailedException>(() => DeviceIdManager.LoadOrRegisterDevice());
            Assert.Equal(DeviceRegistrationErrorCode.Unknown, error.RegistrationErrorCode);
        }
    }
}
