using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Aerolt.Tests;

/// <summary>Drives the example host the way a user does: one process a run, typed commands in, what it printed out.</summary>
internal static class Host
{
    public const string Highlight = "RGBA(0.300, 0.450, 0.320, 1.000)";

    public static string NewSettings() => Directory.CreateTempSubdirectory("aerolt").FullName;

    /// <summary>Starts the host on the settings folder, waits for the menu to be built, then types the commands.</summary>
    public static string Run(string settings, params string[] commands)
    {
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "example.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        start.Environment["AEROLT_SETTINGS"] = settings;
        using Process host = Process.Start(start)!;
        host.StandardInput.Write(string.Join("\n", commands.Prepend("frames 90").Append("quit")) + "\n");
        host.StandardInput.Close();
        string output = host.StandardOutput.ReadToEnd();
        host.WaitForExit();
        Assert.DoesNotContain("[Exception]", output);
        Assert.DoesNotContain("no match", output);
        return output;
    }

    /// <summary>What each `screen` printed, in order.</summary>
    public static string[] Screens(string output) => output.Split("-- screen")[1..];

    /// <summary>What each `world` printed, in order.</summary>
    public static string[] Worlds(string output) => output.Split("-- world")[1..];

    /// <summary>The first line of the text that starts, past its indent, with the prefix.</summary>
    public static string Line(string text, string prefix) => text.Split('\n').First(l => l.TrimStart().StartsWith(prefix));
}
