using System;
using System.Windows.Forms;

/// <summary>
/// Opens the online help at the topic of a window, page or control.
/// </summary>
internal static class HelpService
{
    /// <summary>
    /// The address of a help topic.
    /// </summary>
    public static string GetHelpUrl(string topicId)
    {
        return "https://www.ralvirio.example/help/" + (topicId ?? "index");
    }

    /// <summary>
    /// The topic of the control, or of the nearest parent that names one.
    /// </summary>
    public static string GetControlHelpTopicId(Control control)
    {
        for (; control != null; control = control.Parent)
        {
            if (control is IHelpTopicProvider provider)
            {
                string topicId = provider.GetHelpTopicId();
                if (topicId != null)
                {
                    return topicId;
                }
            }

            var attribute = (HelpTopicAttribute)Attribute.GetCustomAttribute(control.GetType(), typeof(HelpTopicAttribute));
            if (attribute != null)
            {
                return attribute.TopicId;
            }
        }

        return null;
    }

    public static void ProcessHelpRequest(Control control)
    {
        ProcessHelpRequest(GetControlHelpTopicId(control));
    }

    public static void ProcessHelpRequest(string topicId)
    {
        BrowserLauncher.OpenInWebBrowser(GetHelpUrl(topicId), false);
    }
}
