using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using RalviRio.Common.Interfaces;
using RalviRio.Common.MailUserAgents;


/// <summary>
/// Defines an abstraction of generic mail user agent operations.
/// </summary>
internal abstract class MailUserAgentBase {

    /// <summary>
    /// The connector instance associated with this MUA.
    /// </summary>
    protected Connector connector;

    /// <summary>
    /// Returns the internal name of this instance.
    /// </summary>
    /// <returns>A name that is being used as "key" in persisted data</returns>
    public abstract string GetInternalName();

    /// <summary>
    /// Initializes a new instance of the <see cref="MailUserAgentBase"/> class.
    /// </summary>
    /// <param name="connector">The connector instance associated with this MUA.</param>
    public MailUserAgentBase(Connector connector) {
        if (connector == null) {
            throw new ArgumentNullException("connector");
        }
        this.connector = connector;
    }

    /// <summary>
    /// Gets the MUA's user-visible name suitable for UI display.
    /// </summary>
    /// <returns>Gets a user-visible name (no shortcut support!)</returns>
    public virtual string GetDisplayName() {
        return connector.GetDisplayName();
    }

    /// <summary>
    /// Gets the MUA's user visible short name suitable for accessibility, context menus.
    /// </summary>
    /// <returns>Gets a user-visible name that can be used for special purposes where display name is too long or not fit</returns>
    public virtual string GetShortDisplayName() {
        return GetDisplayName();
    }

    /// <summary>
    /// Gets a closed small icon suitable as icon for buttons and such.
    /// </summary>
    /// <returns>Gets a closed small icon suitable as icon for buttons and such.</returns>
    public virtual Bitmap GetSmallBitmap() {
        return IconLoader.Load(connector.GetImageKey(), 16);
    }

    /// <summary>
    /// Gets a value indicating whether this instance is able to
    /// open a certain archive item based on file path.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the open path based calls are available; otherwise, <c>false</c>.
    /// </value>
    public virtual bool CanOpen {
        get {
            return false;
        }
    }

    /// <summary>
    /// Opens and displays the archive item at the specify path.
    /// </summary>
    /// <param name="owner">Owning window, used for positioning child dialogs</param>
    /// <param name="path">The path on disk where the archive item data can be found.</param>
    /// <param name="internalDate">When available, the archive item's internal date used for restore.</param>
    public virtual void Open(IWin32Window owner, string path, DateTime? internalDate) {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Gets a value indicating whether this instance is able to
    /// restore a certain archive item back into the mail user agent's storage.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the restore path based calls are available; otherwise, <c>false</c>.
    /// </value>
    public virtual bool CanRestore {
        get {
            return false;
        }
    }

    /// <summary>
    /// Restores an archive item back into the mail user agent's storage, asking the user for a target mailbox folder.
    /// </summary>
    /// <param name="owner">Owning window, used for positioning child dialogs</param>
    /// <param name="path">The path on disk where the archive item data can be found.</param>
    /// <param name="internalDate">When available, the archive item's internal date used for restore.</param>
    public virtual void Restore(IWin32Window owner, string path, DateTime? internalDate) {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Gets a value indicating whether configuration dialogs can be shown to the user.
    /// </summary>
    /// <value>
    ///   <c>true</c> if configuration dialogs are available; otherwise, <c>false</c>.
    /// </value>
    public virtual bool CanConfigUI {
        get {
            return false;
        }
    }

    /// <summary>
    /// Shows a mailbox configuration dialog to the user.
    /// </summary>
    /// <param name="owner">Owning window, used for positioning child dialogs</param>
    public virtual void ConfigUI(IWin32Window owner) {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Throws an exception that the specified MUA application is not installed.
    /// </summary>
    /// <param name="applicationName">Name of the application as displayed to the user.</param>
    /// <exception cref="UserErrorException">Always.</exception>
    public static void ThrowAppNotFoundException(string applicationName) {
        throw new UserErrorException(SR.AppNotFound(applicationName));
    }

    /// <summary>
    /// Throws an exception that the specified MUA application is not installed.
    /// </summary>
    /// <exception cref="UserErrorException">Always.</exception>
    public void ThrowAppNotFoundException() {
        ThrowAppNotFoundException(GetDisplayName());
    }

    /// <summary>
    /// Throws an exception that a higher version of the MUA application is required.
    /// </summary>
    /// <param name="minVersionStr">The minimum version string in MUA product version notation (e.g. "15" for Outlook 2013)</param>
    /// <exception cref="UserErrorException">Always.</exception>
    public void ThrowHigherAppVersionRequiredException(string minVersionStr) {
        throw new UserErrorException(SR.HigherAppVersionRequired(GetDisplayName(), minVersionStr));
    }

    /// <summary>
    /// Gets the path to the CLIENT executable, if available.
    /// </summary>
    /// <returns>Value is NULL if the path does no exist or is not available.</returns>
    public virtual string GetClientExecutablePath() {
        return null;
    }

    /// <summary>
    /// Gets the client's major version number for identification based on MUA product version notation (e.g. "15" for Outlook 2013)
    /// </summary>
    /// <returns>Zero if the MUA could not be detected for any reason</returns>
    public virtual int GetClientVersion() {
        try {
            string path = GetClientExecutablePath();
            if (path == null || !File.Exists(path)) {
                return 0;
            }
            return FileVersionInfo.GetVersionInfo(path).ProductMajorPart;
        } catch (Exception ex) {
            Logger.Exception("MailUserAgentBase.GetClientVersion", ex);
            return 0;
        }
    }

    /// <summary>
    /// Checks whether the client version matches requirements, otherwise calls ThrowHigherAppVersionRequiredException or ThrowAppNotFoundException.
    /// </summary>
    /// <param name="minVersion">The minimum version MUA product version notation (e.g. "15" for Outlook 2013)</param>
    /// <param name="minVersionStr">The minimum version string in MUA product version notation (e.g. "15" for Outlook 2013)</param>
    public void RequireClientVersion(int minVersion, string minVersionStr) {
        int clientVersion = GetClientVersion();
        if (clientVersion == 0) {
            ThrowAppNotFoundException();
        }
        if (clientVersion < minVersion) {
            ThrowHigherAppVersionRequiredException(minVersionStr);
        }
    }
}
