using Godot;

namespace RENTARIA.scripts.player;

/// <summary>
/// The player's camera; as the player's child it follows the player by itself.
/// </summary>
public partial class Camera : Camera2D
{
}
