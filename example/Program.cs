/*
 * Builds a player with its three states, movement, mask management and camera, wiring private
 * members through Set as a scene load would, and places it in a level with two floors and three
 * collectable masks. It then reads standard input line by line and prints the player's state after
 * each line. A line is a '+'-joined list of actions, or '-' for none, with an optional frame
 * count. Each line goes through Play, which holds the actions for that many frames and then runs
 * one more frame with them released.
 */
using System;
using System.Linq;
using Godot;
using RENTARIA.scripts.mask;
using RENTARIA.scripts.player;
using RENTARIA.scripts.player.states;
using RENTARIA.scripts.state_machine;

/// <summary>
/// Does the engine's part: builds the node tree that the level and player scenes would hold, then
/// presses the actions typed on each line and runs frames.
/// </summary>
public static class Program
{
    public static Player Build(SceneTree tree)
    {
        var player = new Player();
        var stateMachine = new StateMachine();
        // Each state gets its Player member before it joins the state machine, so it is set by the
        // time the tree readies the nodes.
        foreach (var state in new State[] { new GroundState(), new AirState(), new DisabledMovementState() })
        {
            state.Set("Player", player);
            stateMachine.AddChild(state);
        }
        var animatedSprite2D = new AnimatedSprite2D();
        var equippedMaskSprite2D = new Sprite2D { Position = new Vector2(6, -10), Rotation = 0.3f };
        var maskManagement = new MaskManagement();
        maskManagement.Set("_equippedMaskSprite2D", equippedMaskSprite2D);
        var movement = new Movement();
        movement.Set("_characterBody2D", player);
        movement.Set("_animatedSprite2D", animatedSprite2D);
        movement.Set("_maskManagement", maskManagement);
        var camera = new Camera();
        player.Set("StateMachine", stateMachine);
        player.Set("Movement", movement);
        player.Set("MaskManagement", maskManagement);
        player.Set("Camera", camera);
        // All the player's children are attached before the level joins tree.Root, so that single
        // AddChild readies the whole subtree once, children before parents.
        With(player, stateMachine, movement, maskManagement, camera, animatedSprite2D, equippedMaskSprite2D);

        // The first floor's top edge is at y 0 and spans x 0 to 400; the second floor's top is at
        // y 200 and spans x 400 to 1000. Each collectable stands on one of these tops.
        tree.Root.AddChild(With(new Node2D(),
            Box<StaticBody2D>(200, 10, 400, 20), Box<StaticBody2D>(700, 210, 600, 20),
            Collectable("Fire", 150, 0), Collectable("Ice", 300, 0), Collectable("Fire", 600, 200), player));
        return player;
    }

    /// <summary>Presses the actions, runs the frames, releases them and runs one more frame.</summary>
    public static void Play(SceneTree tree, string[] actions, int frames = 1)
    {
        foreach (var action in actions)
            Input.ActionPress(action);
        for (var i = 0; i < frames; i++)
            tree.RunFrame();
        foreach (var action in actions)
            Input.ActionRelease(action);
        tree.RunFrame();
    }

    public static void Main()
    {
        var tree = new SceneTree();
        var player = Build(tree);
        for (string line; (line = Console.ReadLine()) is not null;)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            // For example, "Right+Run 30" holds both actions for 30 frames and then runs a release
            // frame; a second word that is not a number makes int.Parse throw.
            Play(tree, words[0] == "-" ? [] : words[0].Split('+'), words.Length > 1 ? int.Parse(words[1]) : 1);
            var masks = player.MaskManagement;
            Console.WriteLine($"{line}: {player.Position}, {(player.IsOnFloor() ? "on floor" : "in air")}, "
                + $"mask {masks.EquippedMask?.Name ?? "none"}, has [{string.Join(", ", masks.MaskInventory.Select(m => m.Name))}]");
        }
    }

    /// <summary>
    /// Returns the parent so that calls can nest while building the tree.
    /// </summary>
    private static T With<T>(T node, params Node[] children) where T : Node
    {
        foreach (var child in children)
            node.AddChild(child);
        return node;
    }

    /// <summary>A body or area at (x, y) holding a width by height rectangle.</summary>
    private static T Box<T>(float x, float y, float width, float height) where T : Node2D, new() =>
        With(new T { Position = new Vector2(x, y) },
            new CollisionShape2D { Shape = new RectangleShape2D { Size = new Vector2(width, height) } });

    /// <summary>A collectable mask standing on a floor at (x, y), with its hitbox.</summary>
    private static CollectableMask Collectable(string name, float x, float y)
    {
        var collectable = new CollectableMask { Position = new Vector2(x, y) };
        collectable.Set("Mask", new Mask(name, $"The {name} mask.", new Texture2D()));
        // The hitbox is centred on the collectable, so a body point within 10 px across and 20 px
        // up or down of it counts as inside.
        var hitbox = Box<Area2D>(0, 0, 20, 40);
        // The handler is found by name through reflection when the area emits body_entered.
        hitbox.Connect("body_entered", new Callable(collectable, "OnHitboxBodyEntered"));
        return With(collectable, hitbox);
    }
}
