/*
 * Checks each menu section's actions end to end: every test starts the example host through
 * Host.Run with typed commands, then asserts on the text it printed. Screens and Worlds split that
 * text at each `screen` or `world` command, in order, so worlds[1] is the state at the second
 * `world`. Line then picks the first line for one player, monster or row. Tests that pass one
 * settings folder to two Run calls check that what the first process saved is read back by the
 * second, as after a restart.
 */
using static Aerolt.Tests.Host;

namespace Aerolt.Tests;

/// <summary>The sections' actions, sent as messages and seen in the game's state.</summary>
public class ActionTests
{
    /// <summary>
    /// Path prefixes for the item editor's catalogue grid and owned-items grid; the same Cell_ name
    /// can appear in both, so a click must name its grid.
    /// </summary>
    private const string Catalog = "CatalogSide/ItemGrid/GridScroll/Content/", Owned = "InventorySide/ItemGrid/GridScroll/Content/";

    [Fact]
    public void GodModeReachesOnlyTheSelectedPlayerAndThePageShowsEachOnesValue()
    {
        string settings = NewSettings();
        string output = Run(settings, "press Insert", "click GodMode", "click Friend", "frames 60", "screen", "world");

        // Friend is clicked after GodMode, so this screen shows Friend's box unticked while Host's
        // line reads god=on; the second run on the same folder opens with the box ticked, so the
        // setting was saved.
        Assert.Contains("GodMode [ ]", Screens(output)[0]);
        Assert.Contains("god=on", Line(output, "player Host"));
        Assert.Contains("god=off", Line(output, "player Friend"));
        Assert.Contains("GodMode [x]", Screens(Run(settings, "press Insert", "screen"))[0]);
    }

    [Fact]
    public void BodyStatEditsReachTheBodyAndProfilesAreKeptAfterARestart()
    {
        string settings = NewSettings();
        // Typing with no text empties the crit field, and the first world still reads baseCrit=1
        // there.
        string[] worlds = Worlds(Run(settings, "press Insert", "click Nav_Body Stats",
            "type Stat_baseDamage/Value 250", "type Stat_baseCrit/Value", "world",
            "click Profile 1", "type Stat_baseArmor/Value 40", "world"));
        // The trailing space after baseCrit=1 stops a longer value such as 10 from also matching.
        Assert.Contains("baseDamage=250 baseAttackSpeed=1 baseCrit=1 ", worlds[0]);
        Assert.Contains("baseMaxHealth=1 baseRegen=1 baseMoveSpeed=1 baseDamage=1 baseAttackSpeed=1 baseCrit=1 baseArmor=40", worlds[1]);

        // After the restart the first world shows baseDamage=12, not the 250 typed before; only
        // picking Profile 1 brings back that saved profile's values, with armour 40.
        string output = Run(settings, "press Insert", "click Nav_Body Stats", "world", "click Default", "click Profile 1", "world");
        Assert.Contains("baseDamage=12", Worlds(output)[0]);
        Assert.Contains("baseDamage=1 baseAttackSpeed=1 baseCrit=1 baseArmor=40", Worlds(output)[1]);
    }

    [Fact]
    public void ItemsGridAndActionsChangeTheInventory()
    {
        string output = Run(NewSettings(), "press Insert", "click Nav_Items",
            "click Cell_Whetstone/ClickArea", "click Cell_Whetstone/ClickArea", "hold LeftShift", "click Cell_Feather/ClickArea",
            "release LeftShift", "rclick Cell_Whetstone/ClickArea", "world",
            "click Give All", "world", "click Clear", "world", "click Give Random", "world",
            "type ItemGrid/Search lant", "screen");
        string[] worlds = Worlds(output);

        // Two clicks give Whetstone x2, the shift-held click gives Feather x5 and the right click
        // takes one Whetstone back, leaving x1. Give All then adds one of each, turning 1 and 5
        // into 2 and 6 and adding three x1 entries.
        Assert.Contains("items=[Whetstone x1, Feather x5]", Line(worlds[0], "player Host"));
        Assert.Contains("items=[Whetstone x2, Feather x6, Lantern x1, Compass x1, Crown x1]", Line(worlds[1], "player Host"));
        Assert.Contains("items=[]", Line(worlds[2], "player Host"));
        // The random gift is checked only as non-empty and as not Marker.
        Assert.DoesNotContain("items=[]", Line(worlds[3], "player Host"));
        Assert.DoesNotContain("Marker", worlds[3]);
        // The search text lant keeps the Lantern cell on screen and hides Whetstone's.
        Assert.Contains("Cell_Lantern", Screens(output)[0]);
        Assert.DoesNotContain("Cell_Whetstone", Screens(output)[0]);
    }

    [Fact]
    public void ItemEditorEditsThePlayerInventoryAndAMonsterItemList()
    {
        string output = Run(NewSettings(), "press Insert", "click Nav_Items", "click Edit Items",
            $"click {Catalog}Cell_Crown/ClickArea", $"click {Catalog}Cell_Crown/ClickArea", $"click {Owned}Cell_Crown/ClickArea", "world",
            "click Nav_Monsters", "click EditItems", $"click {Catalog}Cell_Lantern/ClickArea", "click Nav_Items", "click Nav_Monsters",
            "screen", "click Beetle", "world");

        // Two catalogue clicks add Crown twice and one click on the owned cell removes one, so x1
        // remains.
        Assert.Contains("items=[Crown x1]", Line(Worlds(output)[0], "player Host"));
        // Leaving Monsters for Items and coming back, the button still counts one item on the
        // monster list. The Beetle spawned afterwards carries it, while the player keeps only the
        // Crown.
        Assert.Contains("\"Edit Items (1)\"", Screens(output)[0]);
        Assert.Contains("items=[Lantern x1]", Line(Worlds(output)[1], "monster BeetleMaster"));
        Assert.Contains("items=[Crown x1]", Line(Worlds(output)[1], "player Host"));
    }

    [Fact]
    public void EquipmentPickedFromASearchIsHeld()
    {
        string output = Run(NewSettings(), "press Insert", "click Friend", "click Nav_Equipment",
            "type IconButtonList/Search beac", "click Action", "world");

        // Friend is picked before the section opens, so the equipment goes to Friend and Host
        // keeps none.
        Assert.Contains("equipment=Beacon", Line(output, "player Friend"));
        Assert.Contains("equipment=none", Line(output, "player Host"));
    }

    [Fact]
    public void BuffsAreGivenAndShownAsActive()
    {
        string output = Run(NewSettings(), "press Insert", "click Nav_Buffs", "click Row/Plus",
            "hold LeftShift", "click Row/Plus#2", "release LeftShift", "click Row/Minus#3", "click Give", "screen", "world",
            "click Friend", "click Nav_Items", "click Nav_Buffs", "screen");

        // Give applies the counts set in the rows in one step. Only buffs with a count show an
        // Owned_ row, so Shield, which was never given, has none.
        Assert.Contains("buffs=[Haste x5, Burn x1]", Line(output, "player Host"));
        Assert.Contains("Owned_Haste", Screens(output)[0]);
        Assert.DoesNotContain("Owned_Shield", Screens(output)[0]);
        // Shown again for a player with no buffs, the rows show that player's counts.
        Assert.DoesNotContain("\"5\"", Screens(output)[1]);
    }

    [Fact]
    public void SpawnAsChangesThePlayersBody()
    {
        string output = Run(NewSettings(), "press Insert", "click Nav_Spawn As", "frames 10",
            "type BodySection/Search wi", "click Wisp", "world");

        // The new body stands at (4.0, 0.0, 2.0), the player's position that the monster and
        // interactable spawns in this file also report.
        Assert.Contains("body=Wisp at (4.0, 0.0, 2.0)", Line(output, "player Host"));
    }

    [Fact]
    public void MonstersSpawnWithTeamEliteAndAiAndKillAllKillsTheMonsterTeam()
    {
        string output = Run(NewSettings(), "press Insert", "click Nav_Monsters",
            "pick EliteDropdown 2", "click BrainDead", "click Wisp", "pick TeamDropdown 4", "click BrainDead", "click Beetle", "pick TeamDropdown 6", "click Beetle", "world",
            "click Kill All Monsters", "world");
        string[] worlds = Worlds(output);

        // The panel's settings carry from one spawn to the next. BrainDead clicked once gives the
        // Wisp ai=off, and clicked again gives the Void Beetle ai=on. The elite picked first
        // applies to both. Dropdown index 4 gave Void and 6 gave None.
        Assert.Contains("team=Monster body=Wisp at (4.0, 0.0, 2.0) elite=FrostCrest items=[] ai=off", Line(worlds[0], "monster WispMaster"));
        Assert.Contains("team=Void body=Beetle at (4.0, 0.0, 2.0) elite=FrostCrest items=[] ai=on", Line(worlds[0], "monster BeetleMaster"));
        Assert.Contains("team=None body=Beetle", worlds[0]);
        // Kill All Monsters kills the Wisp on the Monster team. The first BeetleMaster line, the
        // Void one in the first world, still has a body.
        Assert.Contains("body=dead", Line(worlds[1], "monster WispMaster"));
        Assert.Contains("body=Beetle", Line(worlds[1], "monster BeetleMaster"));
    }

    [Fact]
    public void InteractableSpawnsAtThePlayersPosition()
    {
        string output = Run(NewSettings(), "press Insert", "click Nav_Interactables",
            "type IconButtonList/Search che", "click Action", "world");

        // The search che picks Chest, and no Shrine is spawned with it.
        Assert.Contains("interactable Chest at (4.0, 0.0, 2.0)", output);
        Assert.DoesNotContain("interactable Shrine", output);
    }

    [Fact]
    public void TeleporterActionsChargeSkipAddStacksOpenPortalsAndChangeScene()
    {
        string output = Run(NewSettings(), "press Insert", "click Nav_Teleporter", "click Charge TP", "click Skip Stage",
            "click Add Mountain", "click Gold", "click Newt", "type SceneSearch summ", "click Cold Summit", "world");

        // Charge TP also posts a coloured chat line. Add Mountain clicked once gives shrine=1, and
        // Gold then Newt list their portals in click order. After one Skip Stage and one scene
        // pick, the stage line reads summit with cleared=2.
        Assert.Contains("[Chat] <color=yellow>Charged teleporter</color>", output);
        Assert.Contains("teleporter charge=1 shrine=1 portals=gold newt", output);
        Assert.Contains("stage summit cleared=2", output);
    }

    [Fact]
    public void TimeScaleReachesTheGameAndTheTargetBarStillRefreshesAtZero()
    {
        string output = Run(NewSettings(), "press Insert", "click Nav_World", "slide TimeScale 0",
            "click Friend", "frames 60", "screen", "world");

        // At time scale 0 game time stops, yet 60 frames after the Friend click Player_2 is
        // highlighted, so the target bar still refreshes at scale zero.
        Assert.Contains("timescale 0", output);
        Assert.Contains("\"Time Scale: 0.00\"", Screens(output)[0]);
        Assert.Contains(Highlight, Line(Screens(output)[0], "Player_2"));
    }

    [Fact]
    public void EspLabelsALayerOnlyWhileItIsOnInItsColour()
    {
        string[] screens = Screens(Run(NewSettings(), "press Insert", "click Nav_Monsters", "click Beetle",
            "click Nav_ESP", "screen", "click Esp_Monsters", "screen", "click Esp_Monsters", "screen"));

        // A Beetle is spawned first so a monster exists to label; clicking Esp_Monsters twice
        // shows its red label and then removes it.
        Assert.DoesNotContain("gui label", screens[0]);
        Assert.Contains("gui label \"Beetle\" at (1000, 520, 200, 20) RGBA(1.000, 0.000, 0.000, 1.000)", screens[1]);
        Assert.DoesNotContain("gui label", screens[2]);
    }

    [Fact]
    public void EspColourSetInSettingsIsKeptAfterARestart()
    {
        string settings = NewSettings();
        string output = Run(settings, "press Insert", "click Nav_ESP", "click Esp_Teleporter",
            "click Nav_Settings", "slide Color_Teleporter/Ch_G/S 0.5", "screen");
        // Splitting at Color_Teleporter and taking the first Swatch line after it reads that
        // colour's swatch rather than an earlier one's. The green channel moved to 0.5, while red
        // 0.6 and blue 1.0 stay.
        Assert.Contains("RGBA(0.600, 0.500, 1.000, 1.000)", Line(Screens(output)[0].Split("Color_Teleporter")[1], "Swatch"));

        // The second run opens no window, so the label it draws comes from the Esp_Teleporter
        // switch and the colour saved by the first run.
        output = Run(settings, "screen");
        Assert.Contains("gui label \"Teleporter\" at (1160, 640, 200, 20) RGBA(0.600, 0.500, 1.000, 1.000)", output);
    }

    [Fact]
    public void HostOnlyIgnoresAClientWhileOn()
    {
        string output = Run(NewSettings(), "press Insert", "click Nav_Settings", "click HostOnly", "client on",
            "click Nav_Items", "rclick Cell_Crown/ClickArea", "click Give All", "world",
            "click Nav_Settings", "click HostOnly", "click Nav_Items", "click Give All", "world");

        // The removal at count 0 sends nothing, so Give All is the only message ignored.
        Assert.Single(output.Split("Host Only: ignored")[1..]);
        Assert.Contains("ignored SetItemCountMessage from a client", output);
        // With Host Only switched off again, the same Give All from the client goes through, as
        // the second world shows.
        Assert.Contains("items=[]", Line(Worlds(output)[0], "player Host"));
        Assert.Contains("items=[Whetstone x1", Line(Worlds(output)[1], "player Host"));
    }
}
