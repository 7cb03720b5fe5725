using System;
using System.Collections.Generic;
using Aerolt.Managers;
using RoR2;

namespace Aerolt.UI
{
    /// <summary>
    /// Tracks which NetworkUser (player) the menu is currently editing.
    /// </summary>
    public static class PlayerSelection
    {
        public static NetworkUser Selected { get; private set; }

        public static event Action SelectionChanged;

        public static void Select(NetworkUser user)
        {
            // Re-selecting the current user does not raise SelectionChanged.
            if (Selected == user) return;
            Selected = user;
            SelectionChanged?.Invoke();
        }

        // Bindings kept per-NetworkUser so switching targets doesn't lose their loadouts.
        private static readonly Dictionary<NetworkUser, PlayerConfigBinding> Bindings = new();

        public static PlayerConfigBinding SelectedBinding =>
            Selected != null ? GetOrCreateBinding(Selected) : null;

        public static PlayerConfigBinding GetOrCreateBinding(NetworkUser user)
        {
            // Bindings are created on first use, and a stored null entry is replaced.
            if (!Bindings.TryGetValue(user, out var binding) || binding == null)
            {
                binding = new PlayerConfigBinding(user);
                Bindings[user] = binding;
            }
            return binding;
        }

        /// <summary>
        /// All currently-connected NetworkUsers. Returns a stable list you can iterate.
        /// Automatically picks a local user as selection if none is set yet.
        /// </summary>
        public static IReadOnlyList<NetworkUser> GetPlayers()
        {
            var list = NetworkUser.readOnlyInstancesList;

            // !Selected also catches a NetworkUser that was destroyed but is not C# null. The
            // first user with a localUser is preferred, falling back to the first in the list. An
            // empty list leaves the selection unchanged.
            if ((Selected == null || !Selected)
                && list.Count > 0)
            {
                NetworkUser fallback = null;
                foreach (var user in list)
                {
                    if (user && user.localUser != null) { fallback = user; break; }
                }
                Select(fallback ?? list[0]);
            }

            return list;
        }
    }
}
