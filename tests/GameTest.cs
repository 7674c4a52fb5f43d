using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: a fresh engine over its own persistent data folder, with the host's scene
/// table installed; the game starts at the first scene as the host starts it.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
    protected readonly StringWriter Log = new StringWriter();

    protected GameTest()
    {
        Engine.Output = Log;
        Host.Start(DataPath);
    }

    /// <summary>Stops the game and starts it again over the same saved data.</summary>
    protected void Restart() { Host.Start(DataPath); }

    /// <summary>Runs host commands, one a line, as the host reads them.</summary>
    protected void Do(string commands)
    {
        foreach (var line in commands.Split('\n')) Host.Execute(line);
    }

    protected static T Live<T>() where T : Component => (T)Host.Live(typeof(T));

    public void Dispose()
    {
        Assert.Empty(Engine.Exceptions);
        Engine.Reset(DataPath);
        Engine.Output = Console.Out;
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }
}
