/*
 * Describes one titled UI section that builds itself into a given parent.
 */
using UnityEngine;

namespace Aerolt.UI;

public interface IAeroltSection
{
    string Title { get; }
    GameObject Root { get; }
    void Build(GameObject contentParent);
    void OnShown();
    bool ScrollableContent => true;
}
