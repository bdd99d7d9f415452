/*
 * Two wizard modes: full setup or the Let's Encrypt flow.
 */
namespace RalviRio.Server.Config
{
    public enum SetupWizardMode
    {
        Setup = 0,
        LetsEncrypt = 1
    }
}
