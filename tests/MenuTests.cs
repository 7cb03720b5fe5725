/*
 * Checks the plug-in's start-up, the window's opening and closing, the target bar, navigation, key
 * rebinding and sections added by other plug-ins. Each test starts the host through Host.Run and
 * reads what its `screen` and `world` commands print. Tests that reuse one settings folder for two
 * runs check that the first process's saved settings are read by the next.
 */
using static Aerolt.Tests.Host;

namespace Aerolt.Tests;

/// <summary>The plug-in's start, the window and its settings, as the host loads them.</summary>
public class MenuTests
{
    /// <summary>
    /// The window's name as a screen prints it; whether a screen's text contains it is how these
    /// tests tell the window is open.
    /// </summary>
    private const string Window = "com.Velteria.Aerolt.UniverseUI";

    [Fact]
    public void PluginStartsWithTheWindowHiddenAndTheIconDrawn()
    {
        // Only the 90 frames Host.Run adds have passed and no key was pressed, so the window must
        // be absent while the icon button is drawn.
        string output = Run(NewSettings(), "screen");

        Assert.Contains("[Info: Aerolt] Aerolt UniverseLib UI ready.", output);
        Assert.Contains("gui button \"image NewLogo\" at (8, 8, 48, 48)", output);
        Assert.DoesNotContain(Window, output);
    }

    [Fact]
    public void KeyIconAndCloseButtonOpenAndCloseTheWindow()
    {
        string[] screens = Screens(Run(NewSettings(),
            "press Insert", "screen", "press Insert", "screen",
            "tap 20 20", "screen", "click Aerolt/TitleBar/CloseButton", "screen"));

        Assert.Contains(Window, screens[0]);
        Assert.DoesNotContain(Window, screens[1]);
        Assert.Contains(Window, screens[2]);
        Assert.DoesNotContain(Window, screens[3]);
    }

    [Fact]
    public void HiddenIconStaysHiddenAfterARestart()
    {
        string settings = NewSettings();
        // Clicking ShowIcon once switches the icon off; the second run on the same folder must
        // start with it still off and the box unticked.
        string[] screens = Screens(Run(settings, "press Insert", "click Nav_Settings", "click ShowIcon", "screen"));
        Assert.DoesNotContain("gui button", screens[0]);

        screens = Screens(Run(settings, "press Insert", "click Nav_Settings", "screen"));
        Assert.DoesNotContain("gui button", screens[0]);
        Assert.Contains("ShowIcon [ ]", screens[0]);
    }

    [Fact]
    public void TargetBarListsPlayersAndHighlightsTheOnePicked()
    {
        // After Friend is picked, the highlight moves from Player_1 to Player_2, and Give All then
        // reaches Friend instead of Host.
        string output = Run(NewSettings(), "press Insert", "screen", "click Friend", "frames 60", "screen",
            "click Nav_Items", "click Give All", "world");
        string[] screens = Screens(output);

        Assert.Contains(Highlight, Line(screens[0], "Player_1"));
        Assert.DoesNotContain(Highlight, Line(screens[0], "Player_2"));
        Assert.Contains(Highlight, Line(screens[1], "Player_2"));
        Assert.DoesNotContain(Highlight, Line(screens[1], "Player_1"));
        Assert.Contains("items=[]", Line(output, "player Host"));
        Assert.Contains("items=[Whetstone x1", Line(output, "player Friend"));
    }

    [Fact]
    public void NavShowsOneSectionAtATime()
    {
        string[] screens = Screens(Run(NewSettings(), "press Insert", "screen", "click Nav_Items", "screen"));

        Assert.Contains("PlayerSection", screens[0]);
        Assert.DoesNotContain("ItemsSection", screens[0]);
        Assert.Contains("ItemsSection", screens[1]);
        Assert.DoesNotContain("PlayerSection", screens[1]);
        Assert.Contains(Highlight, Line(screens[1], "Nav_Items"));
        Assert.DoesNotContain(Highlight, Line(screens[1], "Nav_Player"));
    }

    [Fact]
    public void ReboundKeyOpensTheMenuAfterARestartToo()
    {
        string settings = NewSettings();
        // After Rebind_OpenGUI, the F2 press shows as the binding. In the next run Insert no
        // longer opens the window, while F2 does.
        string output = Run(settings, "press Insert", "click Nav_Settings", "click Rebind_OpenGUI", "press F2", "screen");
        Assert.Contains("\"F2\"", Screens(output)[0]);

        string[] screens = Screens(Run(settings, "press Insert", "screen", "press F2", "screen"));
        Assert.DoesNotContain(Window, screens[0]);
        Assert.Contains(Window, screens[1]);
    }

    [Fact]
    public void SectionsFromOtherPluginsShowBeforeAndAfterTheWindowIsBuilt()
    {
        string[] screens = Screens(Run(NewSettings(), "press Insert",
            "click Nav_Early Notes", "click Note", "screen",
            "click Nav_Late Notes", "click Note", "click Note", "screen"));

        // Each section keeps its own count: Early Notes' Note is clicked once and Late Notes'
        // twice, so a shared count would read 3 on the second screen.
        Assert.Contains("\"Clicks: 1\"", screens[0]);
        Assert.Contains("\"Clicks: 2\"", screens[1]);
    }
}
