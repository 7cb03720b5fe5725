using RoR2;
using ZioConfigFile;

namespace Aerolt.Managers;

/// <summary>One player's switches, kept in the config file under the player's id.</summary>
public class PlayerConfigBinding
{
    public PlayerConfigBinding(NetworkUser user)
    {
        GodMode = Load.ConfigFile.Bind($"Player {user.id}", "God Mode", false, "Whether this player's body takes no damage.");
    }

    public ZioConfigEntry<bool> GodMode { get; }
}
