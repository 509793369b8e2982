/*
 * Numbers the device registration error codes. The values skip 2, 5, 10 and 12, and every member
 * sets its number explicitly, so reordering members does not change any code.
 */
namespace AutoMate.Plugins.Crm.Core
{
    public enum DeviceRegistrationErrorCode
    {
        Unknown = 0,
        InterfaceDisabled = 1,
        InvalidRequestFormat = 3,
        UnknownClientVersion = 4,
        BlankPassword = 6,
        MissingDeviceUserNameOrPassword = 7,
        InvalidParameterSyntax = 8,
        InvalidCharactersInCredentials = 9,
        InternalError = 11,
        DeviceAlreadyExists = 13
    }
}
