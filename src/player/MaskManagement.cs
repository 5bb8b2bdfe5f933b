/*
 * Keeps the player's collected masks and lets left and right input, polled every frame, cycle the
 * equipped one through a slot meaning no mask. The cycle index and the equipped mask are kept
 * apart: equipping goes through EquipMask, which shows the mask's thumbnail on the sprite, while
 * FlipMask mirrors that sprite.
 */
using System.Collections.Generic;
using System.Linq;
using RENTARIA.scripts.mask;
using Godot;

namespace RENTARIA.scripts.player;

public partial class MaskManagement : Node
{
    #region Variables

    // Dependencies
    [ExportCategory("Dependencies")]
    [Export]
    private Sprite2D _equippedMaskSprite2D = null;

    // Properties
    public List<Mask> MaskInventory { get; private set; } = new();
    public Mask EquippedMask { get; private set; } = null;
    /// <summary>
    /// Ranges from -1, meaning no mask, to Count - 1.
    /// </summary>
    private int _maskMenuIndex = -1;

    #endregion

    #region Methods

    public override void _Process(double delta)
    {
        if (Input.IsActionJustPressed("MaskMenuLeft"))
            EquipPreviousMask();

        if (Input.IsActionJustPressed("MaskMenuRight"))
            EquipNextMask();
    }

    public bool FlipMask
    {
        set
        {
            _equippedMaskSprite2D.FlipH = value;
            Vector2 maskPos = _equippedMaskSprite2D.Position;
            // True gives a positive rotation and a negative X offset; false mirrors both.
            _equippedMaskSprite2D.Rotation = Mathf.Abs(_equippedMaskSprite2D.Rotation) * (value ? 1 : -1);
            maskPos.X = Mathf.Abs(maskPos.X) * (value ? -1 : 1);
            _equippedMaskSprite2D.Position = maskPos;
        }
    }

    private void EquipPreviousMask()
    {
        if (MaskInventory.Count == 0) return;
        _maskMenuIndex -= 1;
        switch (_maskMenuIndex)
        {
            // Stepping back from -1 wraps to the last mask, for example index 2 with three masks.
            case -2:
                _maskMenuIndex = MaskInventory.Count - 1;
                break;
            case -1:
                EquipMask(null);
                return;
        }

        EquipMask(MaskInventory[_maskMenuIndex]);
    }

    private void EquipNextMask()
    {
        if (MaskInventory.Count == 0) return;
        _maskMenuIndex += 1;
        // Passing the last index returns to the no-mask slot, so the cycle runs none, 0, …, Count
        // - 1, none.
        if (_maskMenuIndex == MaskInventory.Count)
        {
            _maskMenuIndex = -1;
            EquipMask(null);
            return;
        }

        EquipMask(MaskInventory[_maskMenuIndex]);
    }

    /// <summary>
    /// Matches by Name, so another instance with the same name counts as owned.
    /// </summary>
    public bool DoesPlayerHaveMask(Mask mask) => MaskInventory.Any(x => x.Name == mask.Name);

    public void AddMask(Mask newMask)
    {
        GD.Print($"Collected mask \"{newMask.Name}\"");
        if (!DoesPlayerHaveMask(newMask))
            MaskInventory.Add(newMask);
        else
            GD.Print($"Player already had mask \"{newMask.Name}\"");
    }

    public void EquipMask(Mask mask)
    {
        // Null always passes and unequips.
        if (mask is not null && !MaskInventory.Contains(mask))
            return;

        EquippedMask = mask;
        _equippedMaskSprite2D.Texture = mask?.Thumbnail;
    }

    #endregion
}
