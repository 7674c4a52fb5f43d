/*
 * Opens the device mail app with a feedback address, a subject and a body that carries the device
 * model and OS.
 */
using UnityEngine;

public static class SendMail
{
    public static void OpenMailApp()
    {
        string email = "feedback@studio.example";
        string subject = MyEscapeURL("FEEDBACK/SUGGESTION for ARQY.IO");
        string body = MyEscapeURL("Please Enter your message here\n\n\n\n________\n\n" +
                        "Please Do Not Modify This\n\nModel: " + SystemInfo.deviceModel + "\n\nOS: " + SystemInfo.operatingSystem
                        + "\n\n________");
        Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
    }

    /// <summary>
    /// EscapeUriString percent-encodes spaces and newlines so they stay intact inside the mailto
    /// URI.
    /// </summary>
    static string MyEscapeURL(string url)
    {
        return System.Uri.EscapeUriString(url);
    }
}
