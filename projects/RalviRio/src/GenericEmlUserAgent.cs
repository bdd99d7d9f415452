using System;
using System.Diagnostics;
using System.Windows.Forms;

using RalviRio.Common.Interfaces;
using RalviRio.Common.MailUserAgents;


/// <summary>
/// Provides generic access to EML files (default opener, no special restore)
/// </summary>
internal sealed class GenericEmlUserAgent : MailUserAgentBase {

    /// <summary>
    /// Initializes a new instance of the <see cref="GenericEmlUserAgent"/> class.
    /// </summary>
    public GenericEmlUserAgent()
        : base(new GenericEmlConnector()) {
    }

    /// <summary>
    /// Returns the internal name of this instance.
    /// </summary>
    /// <returns>
    /// A name that is being used as "key" in persisted data
    /// </returns>
    public override string GetInternalName() {
        return "GenericEML";
    }

    /// <summary>
    /// Gets a value indicating whether this instance is able to
    /// open a certain archive item based on file path.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the open path based calls are available; otherwise, <c>false</c>.
    /// </value>
    public override bool CanOpen {
        get {
            return true;
        }
    }

    /// <summary>
    /// Opens and displays the archive item at the specify path.
    /// </summary>
    /// <param name="owner">Owning window, used for positioning child dialogs</param>
    /// <param name="path">The path on disk where the archive item data can be found.</param>
    /// <param name="internalDate">When available, the archive item's internal date used for restore.</param>
    public override void Open(IWin32Window owner, string path, DateTime? internalDate) {
        ProcessStartInfo psi = new ProcessStartInfo(path) {
            UseShellExecute = true
        };
        Process.Start(psi);
    }

    /// <summary>
    /// Gets a value indicating whether this instance is able to
    /// restore a certain archive item back into the mail user agent's storage.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the restore path based calls are available; otherwise, <c>false</c>.
    /// </value>
    public override bool CanRestore {
        get {
            return false;
        }
    }
}
