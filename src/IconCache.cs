using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace Aerolt.Classes;

/// <summary>Icons for the lists: an item's own sprite, and one sprite per body made from its portrait.</summary>
public static class IconCache
{
    private static readonly Dictionary<CharacterBody, Sprite> BodyIcons = new();

    public static void LoadItemIcon(ItemDef def, Action<Sprite> onLoaded) => onLoaded(def.pickupIconSprite);

    /// <summary>Portraits are textures, so the sprite over the whole texture is made once and kept.</summary>
    public static Sprite GetBodyIcon(CharacterBody body)
    {
        if (BodyIcons.TryGetValue(body, out Sprite sprite)) return sprite;
        Texture2D texture = body.portraitIcon as Texture2D;
        sprite = texture ? Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)) : null;
        return BodyIcons[body] = sprite;
    }

    public static Sprite GetMasterIcon(CharacterMaster master) => GetBodyIcon(master.bodyPrefab.GetComponent<CharacterBody>());
}
