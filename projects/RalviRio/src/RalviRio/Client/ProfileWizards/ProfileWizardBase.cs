/*
 * Abstract base for profile wizards: each produces a profile when run and supplies an image key
 * and a display name.
 */
using System.Windows.Forms;

namespace RalviRio.Client.ProfileWizards
{
    public abstract class ProfileWizardBase : IExportWizard
    {
        public abstract Profile2 Run(IWin32Window owner, out bool showEditor);
        public abstract string GetImageKey();
        public abstract string GetDisplayName();
    }
}
