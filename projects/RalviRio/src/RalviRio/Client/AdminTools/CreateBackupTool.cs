/*
 * Asks for a target folder and backs up the store there on the server, showing a progress dialog.
 * A folder equal to the source or to the program directory is refused and the folder dialog opens
 * again. The method returns true once a backup has been started, even if it failed, and false when
 * the user cancels.
 */
using System;
using System.IO;
using System.Windows.Forms;

using RalviRio.Common.Progress;
using RalviRio.Common.Types;
using RalviRio.Core;

namespace RalviRio.Client.AdminTools
{
    public static class CreateBackupTool
    {
        public static bool Execute(IWin32Window owner)
        {
            var fbd = new FolderBrowserDialog() { RootFolder = Environment.SpecialFolder.MyComputer, Description = StringResources.BackupToFSDescription };
            var lastHomeBackupTarget = AppSettings.Instance.Get(AppSettings.LastHomeBackupTargetName);

            // The last target is preselected only if that folder still exists.
            if (lastHomeBackupTarget != null && Directory.Exists(lastHomeBackupTarget))
            {
                fbd.SelectedPath = lastHomeBackupTarget;
            }

            // The Home product in portable mode backs up its portable base directory; in all other
            // cases the server reports the store path.
            var sourceFolder = ProductInfo.ProductType == ProductType.Home && PortableMode.IsPortable ? PortableMode.PortableBaseDirectory : ClientContext.Current.Intf.StoreGetPath();

            // The loop shows the folder dialog again after a refused folder; Cancel ends the loop
            // and the method returns false.
            while (fbd.ShowDialog(owner) == DialogResult.OK)
            {
                var targetFolder = fbd.SelectedPath;

                // Full paths are compared in lower case, so "C:\Data" and "c:\data\." count as the
                // same folder.
                var normalizedTarget = Path.GetFullPath(targetFolder).ToLowerInvariant();

                if (normalizedTarget == Path.GetFullPath(sourceFolder).ToLowerInvariant() ||
                    normalizedTarget == Path.GetFullPath(MSEnv.AppDir).ToLowerInvariant())
                {
                    MessageBox.Show(owner, StringResources.HomeBackupTargetDirectoryNoAccess($"'{targetFolder}'", "RalviRio"), "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    continue;
                }

                // The target is remembered before the backup runs, so it is kept even if the
                // backup fails.
                AppSettings.Instance.Set(AppSettings.LastHomeBackupTargetName, targetFolder);

                try
                {
                    // The callback gets the terminal ID from the progress dialog and returns null
                    // because the backup produces no result.
                    TerminalProgressDialog.Run(owner, (terminalID) =>
                    {
                        ClientContext.Current.Intf.StoreBackupHome(terminalID, sourceFolder, targetFolder);
                        return null;
                    }, "CreateBackupTool_Execute", true);
                }
                catch (Exception ex)
                {
                    // A failed backup is reported, and the method still returns true.
                    MessageReporter.Exception(owner, ex);
                }

                fbd.Dispose();
                return true;
            }

            fbd.Dispose();
            return false;
        }
    }
}
