/*
 * Turns a form's state and bounds into a comma-separated string and back, so a window can reopen
 * where it was. The string is "Maximized,<screen device name>", "Minimized" or
 * "Normal,left,top,width,height", for example "Normal,100,50,800,600". Restoring swallows every
 * error.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

internal static class WindowPositionHelper
{
    public static string GetWindowPos(Form form)
    {
        var pos = new List<string>();
        switch (form.WindowState)
        {
            case FormWindowState.Maximized:
                pos.Add("Maximized");
                pos.Add(Screen.FromControl(form)
                    .DeviceName);
                break;

            case FormWindowState.Minimized:
                pos.Add("Minimized");
                break;

            case FormWindowState.Normal:
            default:
                pos.Add("Normal");
                pos.Add(form.Left.ToString());
                pos.Add(form.Top.ToString());
                pos.Add(form.Width.ToString());
                pos.Add(form.Height.ToString());
                break;
        }

        return String.Join(",", pos.ToArray());
    }

    public static void SetWindowPos(Form form, String position)
    {
        try
        {
            if (!String.IsNullOrEmpty(position))
            {
                var s = position.Split(new[] { ',' });
                if (s.Length == 0)
                {
                    return;
                }

                switch (s[0])
                {
                    case "Maximized":
                    {
                        // Matches the saved device name against the current screens and falls back
                        // to the primary screen if that one is gone; moving to its working area
                        // first makes the maximize happen on that screen.
                        var screen = FindScreen(FixupScreenDeviceName(s[1])) ??
                                     Screen.PrimaryScreen;

                        form.StartPosition = FormStartPosition.Manual;
                        form.Location = screen.WorkingArea.Location;
                        form.WindowState = FormWindowState.Maximized;
                    }
                        return;

                    // A minimized window is not restored minimized, and it also skips the size
                    // check below.
                    case "Minimized":
                        return;

                    default:
                    {
                        // Missing or non-numeric fields throw here and end in the empty catch, so
                        // the form's bounds stay untouched.
                        var rect = new Rectangle(Int32.Parse(s[1]), Int32.Parse(s[2]), Int32.Parse(s[3]),
                            Int32.Parse(s[4]));
                        var screen = Screen.FromRectangle(rect) ?? Screen.PrimaryScreen;
                        // Saved bounds are used only if they fit wholly inside one screen's
                        // working area.
                        if (screen.WorkingArea.Contains(rect))
                        {
                            form.StartPosition = FormStartPosition.Manual;
                            form.SetBounds(rect.X, rect.Y, rect.Width, rect.Height);
                            return;
                        }
                    }
                        break;
                }
            }

            {
                // Reached for an empty string or for bounds that did not fit: a form as wide or as
                // tall as its screen's working area is maximized instead.
                var screen = Screen.FromControl(form) ?? Screen.PrimaryScreen;
                if (screen.WorkingArea.Width <= form.Width || screen.WorkingArea.Height <= form.Height)
                {
                    form.WindowState = FormWindowState.Maximized;
                }
            }
        }
        catch
        {
            // ignore invalid window position
        }
    }

    private static String FixupScreenDeviceName(String str)
    {
        // Cuts the name at the first NUL; both saved and live names pass through here, so a
        // trailing NUL on either side does not stop a match.
        int idx = str.IndexOf('\0');
        if (idx != -1)
        {
            return str.Substring(0, idx);
        }

        return str;
    }

    private static Screen FindScreen(String deviceName)
    {
        foreach (var screen in Screen.AllScreens)
        {
            if (FixupScreenDeviceName(screen.DeviceName) == deviceName)
            {
                return screen;
            }
        }
        return null;
    }
}
