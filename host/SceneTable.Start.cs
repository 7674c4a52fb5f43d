using System;
using System.IO;
using UnityEngine;

public static partial class SceneTable
{
    /// <summary>The first scene: the splash and the persistent singletons.</summary>
    static void Splash()
    {
        Scene("SplashScreen", () =>
        {
            Obj("SplashScript", null, null, typeof(SplashScript));
            Managers();
        });
    }

    /// <summary>One object holding every persistent singleton; InventoryController keeps it across scenes.</summary>
    static void Managers()
    {
        var managers = Obj("Managers", null, null, typeof(InventoryController), typeof(SoundController), typeof(BGMusicController),
            typeof(LocalizationManager), typeof(TimeManager), typeof(GPGSController), typeof(FirebaseController), typeof(GoWController),
            typeof(Purchaser), typeof(RemoteImageDownloader), typeof(OwnAdController), typeof(FlurryController),
            typeof(IronSourceController), typeof(AdmobController));
        Set(managers.GetComponent<LocalizationManager>(), "languagesFile", new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Localization", "Languages.json"))));
        // The game's servers, pointed at the stand-ins on this machine.
        // Each run asks a time server of its own: the first loopback address whose port 123 is free.
        for (int x = 1; ntpAddress == null && x < 255; x++)
            try { Ntp.NtpServer.Start("127.0.0." + x); ntpAddress = "127.0.0." + x; } catch (System.Net.Sockets.SocketException) { }
        Set(managers.GetComponent<TimeManager>(), "ntpServer", ntpAddress);
        string web = Web.WebServer.Start(WebFolder);
        Set(managers.GetComponent<OwnAdController>(), "serverURL", web + "promo/");
        Set(managers.GetComponent<RemoteImageDownloader>(), "ImageURL", web + "images/");
    }

    /// <summary>The address this run's time server answers on (null while none could bind).</summary>
    static string ntpAddress;

    /// <summary>The folder the web stand-in serves: the host's own, or one a test sets.</summary>
    public static string WebFolder = Path.Combine(AppContext.BaseDirectory, "web");

    static void Menus()
    {
        Scene("MainMenu", () => { });
    }
}
