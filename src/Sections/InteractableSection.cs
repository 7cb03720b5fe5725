using System.Linq;
using Aerolt.Messages;
using RoR2;
using UnityEngine;

namespace Aerolt.UI.Sections;

/// <summary>A searchable list of the game's interactable spawn cards; a click spawns one at the local player.</summary>
public class InteractableSection : IAeroltSection
{
    private IconButtonList<InteractableSpawnCard> _list;

    public GameObject Root { get; private set; }
    public string Title => "Interactables";
    public bool ScrollableContent => false;

    public void Build(GameObject contentParent)
    {
        _list = new IconButtonList<InteractableSpawnCard>(card => card.name, (_, _, _) => { }, Spawn);
        Root = _list.Build(contentParent,
            Resources.LoadAll<InteractableSpawnCard>(InteractableSpawnMessage.SpawnCardFolder).OrderBy(card => card.name));
    }

    public void OnShown() { }

    private static void Spawn(InteractableSpawnCard card)
    {
        var player = LocalUserManager.GetFirstLocalUser();
        // As on the Monsters page: without a spawned local body there is no position, so nothing is sent.
        if (player?.cachedBody == null) return;
        new InteractableSpawnMessage(card, player.cachedBody.transform.position).SendToServer();
    }
}
