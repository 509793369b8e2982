/*
 * Supplies the LiveId device credentials for a CRM connection. They are read from a per-user XML
 * file, or created and registered once. LoadOrRegisterDevice looks for the file first. Only when
 * the file is missing does it make a name and password with NewSecret, send them through Register,
 * and save them. So a refused or failed registration writes nothing, and the next call starts over
 * with new secrets. Register posts to RegistrationUri and turns any refusal into
 * DeviceRegistrationFailedException, which carries the service's error code.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.ServiceModel.Description;
using System.Xml;
using System.Xml.Linq;

namespace AutoMate.Plugins.Crm.Core
{
    /// <summary>
    /// The LiveId device credential of this machine: the one an earlier registration kept in a
    /// file under the user's profile, or else a new device name and password, registered with the
    /// device registration service and then kept in that file.
    /// </summary>
    public static class DeviceIdManager
    {
        /// <summary>
        /// The device registration service.
        /// </summary>
        public static Uri RegistrationUri { get; set; } = new Uri("https://login.live.com/ppsecure/DeviceAddCredential.srf");

        private static string DeviceFile
        {
            // Built again on every read from the current user's local application data folder, so
            // each Windows account keeps and registers its own device.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LiveDeviceID", "LiveDevice.xml"); }
        }

        public static ClientCredentials LoadOrRegisterDevice()
        {
            var file = DeviceFile;
            XElement device;
            // An existing file is used without contacting the service. If it lacks a UserName or
            // Password element, the string cast gives null and that null goes into the
            // credentials.
            if (File.Exists(file))
            {
                device = XElement.Load(file);
            }
            else
            {
                // The name is "11" followed by 24 random characters, 26 in all. The password is 24
                // random characters.
                device = new XElement("Device",
                    new XElement("UserName", "11" + NewSecret(24)),
                    new XElement("Password", NewSecret(24)));
                // Registration runs before the save, so a refusal or a failed request leaves no
                // file behind.
                Register((string)device.Element("UserName"), (string)device.Element("Password"));
                // Creates the LiveDeviceID folder on first use, since Save needs it to exist.
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                device.Save(file);
            }

            var credentials = new ClientCredentials();
            credentials.UserName.UserName = (string)device.Element("UserName");
            credentials.UserName.Password = (string)device.Element("Password");
            return credentials;
        }

        /// <summary>
        /// Sends the device name and password; the service answers
        /// &lt;DeviceAddResponse Success="true"/&gt;, or Success="false" with &lt;Error Code="n"/&gt;.
        /// </summary>
        private static void Register(string name, string password)
        {
            // The ClientInfo name is a new GUID on each call. The name and password travel as
            // plain element text.
            var request = new XElement("DeviceAddRequest",
                new XElement("ClientInfo", new XAttribute("name", Guid.NewGuid()), new XAttribute("version", "1.0")),
                new XElement("Authentication", new XElement("Membername", name), new XElement("Password", password)));

            string answer;
            using (var web = new WebClient())
            {
                web.Headers[HttpRequestHeader.ContentType] = "application/soap+xml; charset=UTF-8";
                // DisableFormatting sends the XML on one line. A network failure or an HTTP error
                // status throws WebException here, before any parsing, so it reaches the caller as
                // that exception and not as DeviceRegistrationFailedException.
                answer = web.UploadString(RegistrationUri, request.ToString(SaveOptions.DisableFormatting));
            }

            // Stays Unknown when the answer is not XML, has no Error element or Code attribute, or
            // carries a number the enum does not define.
            var code = DeviceRegistrationErrorCode.Unknown;
            try
            {
                var response = XElement.Parse(answer);
                // Only the exact text "true" counts as success. "True" or a missing attribute
                // falls through to the error path.
                if ((string)response.Attribute("Success") == "true")
                    return;
                int number;
                var error = (string)response.Element("Error")?.Attribute("Code");
                // For example, Code="abc" fails TryParse and leaves Unknown. A numeric code
                // becomes an enum member only if DeviceRegistrationErrorCode defines that number.
                if (int.TryParse(error, out number) && Enum.IsDefined(typeof(DeviceRegistrationErrorCode), number))
                    code = (DeviceRegistrationErrorCode)number;
            }
            catch (XmlException)
            {
            }
            // Reached for every answer that is not a success, including ones the catch above could
            // not parse.
            throw new DeviceRegistrationFailedException(code);
        }

        private static string NewSecret(int length)
        {
            const string letters = "abcdefghijklmnopqrstuvwxyz0123456789";
            var bytes = new byte[length];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            // Each random byte picks letters[b % 36], giving only lowercase letters and digits.
            // For example, byte 40 gives letters[4], which is 'e', and byte 0 gives 'a'.
            return new string(bytes.Select(b => letters[b % letters.Length]).ToArray());
        }
    }

    /// <summary>
    /// The device registration service refused the device.
    /// </summary>
    public class DeviceRegistrationFailedException : Exception
    {
        /// <summary>
        /// The code is kept in RegistrationErrorCode and also added to the message through the
        /// enum's ToString. A defined value shows as its member name, for example "...refused:
        /// Unknown".
        /// </summary>
        public DeviceRegistrationFailedException(DeviceRegistrationErrorCode code)
            : base("The LiveId device registration was refused: " + code)
        {
            RegistrationErrorCode = code;
        }

        public DeviceRegistrationErrorCode RegistrationErrorCode { get; }
    }
}
