using System;
using System.Windows.Forms;
using RalviRio.Client;

/// <summary>
/// The client's message boxes, titled with the application's name.
/// </summary>
internal static class MessageDisplay
{
    private static string Caption
    {
        get { return Application.ProductName; }
    }

    public static DialogResult Show(IWin32Window owner, string text, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
        return MessageBox.Show(owner, text, Caption, buttons, icon);
    }

    public static void Error(IWin32Window owner, string text)
    {
        Show(owner, text, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    public static void Information(IWin32Window owner, string text)
    {
        Show(owner, text, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    public static void Warning(IWin32Window owner, string text)
    {
        Show(owner, text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }

    public static bool WarningYesNo(IWin32Window owner, string text)
    {
        return Show(owner, text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
    }

    public static bool Confirm(IWin32Window owner, string text)
    {
        return Show(owner, text, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK;
    }

    public static bool ConfirmYesNo(IWin32Window owner, string text)
    {
        return Show(owner, text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
    }

    /// <summary>
    /// Tells that the operation the user started has completed.
    /// </summary>
    public static void ShowProcessCompleted(IWin32Window owner)
    {
        Information(owner, StringResources.ProcessCompleted);
    }

    /// <summary>
    /// Logs the exception and shows its message.
    /// </summary>
    public static void Exception(IWin32Window owner, Exception ex)
    {
        Exception(owner, ex, ExceptionHelper.Format(ex));
    }

    /// <summary>
    /// Logs the exception and shows the message given for it.
    /// </summary>
    public static void Exception(IWin32Window owner, Exception ex, string message)
    {
        Logger.Exception(ex);
        Error(owner, message);
    }
}
