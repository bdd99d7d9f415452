/*
 * License activation choices; Undefined is zero, so a default value means no choice.
 */
namespace RalviRio.Server.Config
{
    public enum LicenseActivationMode
    {
        Undefined = 0,
        LicenseFile = 1,
        OnlineActivation = 2,
        TrialLicense = 3
    }
}
