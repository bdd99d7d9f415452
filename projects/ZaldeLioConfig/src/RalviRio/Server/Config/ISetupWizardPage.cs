/*
 * A wizard page's navigation checks, its processing step and its activation hook.
 */
namespace RalviRio.Server.Config
{
    public interface ISetupWizardPage
    {
        bool CanGoNext();
        bool CanGoBack();
        bool ProcessPage();
        void ActivatePage();
    }
}
