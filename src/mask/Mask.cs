/*
 * Holds a mask's name, description and thumbnail texture as an inspector-editable Godot resource;
 * collectable sprites display its thumbnail.
 */
using Godot;

namespace RENTARIA.scripts.mask;

/// <summary>
/// Contains the mask information that the player can have.
/// </summary>
[GlobalClass, Tool]
public partial class Mask : Resource
{
    public Mask(string maskName, string maskDescription, Texture2D maskThumbnail)
    {
        Name = maskName;
        Description = maskDescription;
        Thumbnail = maskThumbnail;
    }

    /// <summary>
    /// Godot creates resources through a parameterless constructor; this one gives empty strings
    /// and a null thumbnail.
    /// </summary>
    public Mask() : this(string.Empty, string.Empty, null)
    {
    }
    
    [Export] public string Name { get; set; }
    [Export(PropertyHint.MultilineText)] public string Description { get; set; }
    [Export] public Texture2D Thumbnail { get; set; }
}
