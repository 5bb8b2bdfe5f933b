using Godot;
using RENTARIA.scripts.player;

namespace RENTARIA.scripts.mask;

/// <summary>
/// The collectable mask that the player can pick up.
/// </summary>
[Tool]
public partial class CollectableMask : Sprite2D
{
    [Export]
    private Mask Mask
    {
        get;
        set
        {
            // Thumbnail is copied into Texture whenever a mask is assigned; a null mask keeps the
            // old texture.
            field = value;
            if (value is not null)
                Texture = value.Thumbnail;
        }
    }
    
    public override void _Process(double delta)
    {
        // Reassigning each editor frame reruns the setter so edits to the mask's thumbnail show
        // up.
        if (Engine.IsEditorHint())
            // Fixes the thumbnail from not updating in the editor.
            // Dumb way to do it, but oh well.
            Mask = Mask;
    }

    private void OnHitboxBodyEntered(Node2D body)
    {
        if (Engine.IsEditorHint())
            return;
        
        // Adds the mask to the player and removes it from the game.
        if (body is Player player)
        {
            // A mask the player already has is left in the level rather than removed.
            if (player.MaskManagement.DoesPlayerHaveMask(Mask))
                return;
            
            player.MaskManagement.AddMask(Mask);
            QueueFree();
        }
    }
}
