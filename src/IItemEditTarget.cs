using RoR2;

namespace Aerolt.UI;

/// <summary>
/// What the item editor edits: the label over its right grid, a count per item and a change of
/// that count.
/// </summary>
public interface IItemEditTarget
{
    string RightLabel { get; }
    int GetCount(ItemDef def);
    void Adjust(ItemDef def, int amount);
}
