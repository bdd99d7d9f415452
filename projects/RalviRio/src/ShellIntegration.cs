/*
 * Gives the process and individual Windows Forms windows a taskbar identity so the shell groups
 * and pins them consistently. ConfigureApplicationTaskBarPinning must run first and only once: it
 * sets the process-wide explicit AppUserModelID and stores the relaunch values. The per-window
 * methods then write either the full relaunch set or a prevent-pinning flag into each window's
 * shell property store. A weak table records which mode each form received, so a form cannot be
 * switched to the other mode.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;

internal sealed class ShellIntegration
{
    public static readonly string Client = "RalviRio.RalviRio.Client";

    /// <summary>
    /// All keys share one format id and differ only by property id; they are written into each
    /// window's property store below.
    /// </summary>
    public static readonly PropertyKey PreventPinning = PropertyKey.Create(new Guid("{9F4C2855-9F79-4B39-A8D0-E1D42DE1D5F3}"), 9);
    public static readonly PropertyKey AppUserModelId = PropertyKey.Create(new Guid("{9F4C2855-9F79-4B39-A8D0-E1D42DE1D5F3}"), 5);
    public static readonly PropertyKey RelaunchCommand = PropertyKey.Create(new Guid("{9F4C2855-9F79-4B39-A8D0-E1D42DE1D5F3}"), 2);
    public static readonly PropertyKey RelaunchDisplayNameResource = PropertyKey.Create(new Guid("{9F4C2855-9F79-4B39-A8D0-E1D42DE1D5F3}"), 4);
    public static readonly PropertyKey RelaunchIconResource = PropertyKey.Create(new Guid("{9F4C2855-9F79-4B39-A8D0-E1D42DE1D5F3}"), 3);

    /// <summary>
    /// Markers compared by reference that record the mode chosen for each form.
    /// </summary>
    private static readonly object PreventPinningMarker = new object();
    private static readonly object EnablePinningMarker = new object();
    /// <summary>
    /// Keys are held weakly, so a collected form drops its entry without explicit removal.
    /// </summary>
    private static readonly ConditionalWeakTable<Form, object> _configuredWindows = new ConditionalWeakTable<Form, object>();

    private static string _applicationId;
    private static string _displayNameResource;
    private static string _relaunchCommand;
    private static string _relaunchIconResource;
    /// <summary>
    /// Set by a successful configure call or by LockConfiguration; once it is true, configuring
    /// again throws.
    /// </summary>
    private static bool _configureLocked;

    public ShellIntegration()
    {
    }

    public static bool IsConfigured
    {
        get { return _applicationId != null; }
    }

    /// <summary>
    /// All four arguments are checked before anything changes, so a call that fails here leaves the
    /// process unconfigured.
    /// </summary>
    public static void ConfigureApplicationTaskBarPinning(string applicationId, string displayNameResource, string relaunchCommand, string relaunchIconResource)
    {
        if (_configureLocked)
        {
            throw new InvalidOperationException("You can not configure pinning twice or after you created a MSForm.");
        }

        if (applicationId == null)
        {
            throw new ArgumentNullException("applicationId");
        }

        if (displayNameResource == null)
        {
            throw new ArgumentNullException("displayNameResource");
        }

        if (relaunchCommand == null)
        {
            throw new ArgumentNullException("relaunchCommand");
        }

        if (relaunchIconResource == null)
        {
            throw new ArgumentNullException("relaunchIconResource");
        }

        ShellNativeMethods.SetCurrentProcessExplicitAppUserModelID(applicationId);
        _applicationId = applicationId;
        _displayNameResource = displayNameResource;
        _relaunchCommand = relaunchCommand;
        _relaunchIconResource = relaunchIconResource;
        _configureLocked = true;
    }

    public static void PreventTaskBarPinning(Form window)
    {
        AssertConfigured();
        MarkPinningMode(window, PreventPinningMarker);
        var store = new WindowPropertyStore(window);
        // Only the flag and the application id are written; the relaunch values stay unset on this
        // window.
        store.SetBoolValue(PreventPinning, true);
        store.SetStringValue(AppUserModelId, _applicationId);
    }

    public static void ConfigureFormTaskBarPinning(Form form)
    {
        AssertConfigured();
        // Uses the values stored at configure time, so every configured form shares one identity
        // and one relaunch command.
        InternalConfigureFormTaskBarPinning(form, _applicationId, _displayNameResource, _relaunchCommand, _relaunchIconResource);
    }

    private static void InternalConfigureFormTaskBarPinning(Form form, string applicationId, string displayNameResource, string relaunchCommand, string relaunchIconResource)
    {
        MarkPinningMode(form, EnablePinningMarker);
        var store = new WindowPropertyStore(form);
        store.SetBoolValue(PreventPinning, false);
        store.SetStringValue(AppUserModelId, applicationId);
        store.SetStringValue(RelaunchDisplayNameResource, displayNameResource);
        store.SetStringValue(RelaunchCommand, relaunchCommand);
        store.SetStringValue(RelaunchIconResource, relaunchIconResource);
    }

    private static void MarkPinningMode(Form window, object pinningMarker)
    {
        object existingMarker;
        // Repeating the same mode is allowed and rewrites the properties. Asking for the other
        // mode throws before any property is written.
        if (_configuredWindows.TryGetValue(window, out existingMarker))
        {
            if (existingMarker != pinningMarker)
            {
                throw new InvalidOperationException("Already disabled pinning.");
            }
        }
        else
        {
            _configuredWindows.Add(window, pinningMarker);
        }
    }

    private static void AssertConfigured()
    {
        if (!IsConfigured)
        {
            throw new InvalidOperationException("Not configured yet. Use ConfigureApplicationTaskBarPinning first.");
        }
    }

    /// <summary>
    /// After this call, ConfigureApplicationTaskBarPinning always throws. If it hadn't run yet,
    /// IsConfigured stays false and the per-window methods throw.
    /// </summary>
    public static void LockConfiguration()
    {
        _configureLocked = true;
    }

    [SuppressUnmanagedCodeSecurity]
    internal static class ShellNativeMethods
    {
        /// <summary>
        /// Returns an HRESULT.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "SetCurrentProcessExplicitAppUserModelID")]
        internal static extern int SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string AppID);
    }
}
