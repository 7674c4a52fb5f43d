using UnityEngine;

public static partial class SceneTable
{
    /// <summary>The first scene: the splash and the persistent singletons.</summary>
    static void Splash()
    {
        scenes["SplashScreen"] = () =>
        {
            Obj("SplashScript", null, null, typeof(SplashScript));
            Managers();
        };
    }

    /// <summary>One object holding every persistent singleton; InventoryController keeps it across scenes.</summary>
    static void Managers()
    {
        Obj("Managers", null, null, typeof(InventoryController), typeof(BGMusicController), typeof(TimeManager), typeof(GPGSController));
    }

    static void Menus()
    {
        scenes["MainMenu"] = () => { };
    }
}
