// A plain stand-in for the Godot 4.4 engine and its C# API, so that the scripts run outside Godot.
// It holds only the members that src/ and the example call, under GodotSharp's names. It draws
// nothing; bodies are points and the only shapes are rectangles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
#pragma warning disable CS9113 // attribute arguments are kept by the editor only

namespace Godot;

public class ToolAttribute : Attribute;
public class GlobalClassAttribute : Attribute;
/// <summary>
/// Timer.Start with a positive time only sets the time left here, while Godot also stores that time
/// as WaitTime, so a repeating timer restarts with the old WaitTime.
/// </summary>
public class ExportAttribute(PropertyHint hint = PropertyHint.None, string hintString = "") : Attribute;
public class ExportCategoryAttribute(string name) : Attribute;
public class ExportSubgroupAttribute(string name, string prefix = "") : Attribute;
public enum PropertyHint { None, Range, MultilineText }

public record StringName(string Name)
{
    public static implicit operator StringName(string name) => new(name);
    public override string ToString() => Name;
}

public record struct Vector2(float X, float Y)
{
    public static readonly Vector2 Zero = new(0, 0);
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
    public static Vector2 operator *(Vector2 v, float scale) => new(v.X * scale, v.Y * scale);
    public override string ToString() => $"({X}, {Y})";
}

public static class Mathf
{
    public static float Abs(float s) => Math.Abs(s);
    public static float MoveToward(float from, float to, float delta) =>
        Math.Abs(to - from) <= delta ? to : from + Math.Sign(to - from) * delta;
}

public static class GD
{
    public static void Print(string what) => Console.WriteLine(what);
}

public static class Engine
{
    /// <summary>Turned on by a host that plays the editor.</summary>
    public static bool EditorHint { get; set; }
    public static bool IsEditorHint() => EditorHint;
}

public static class Input
{
    private static readonly HashSet<StringName> Actions = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "project.godot"))
        .SkipWhile(line => line != "[input]").Skip(1).TakeWhile(line => !line.StartsWith('['))
        .Where(line => line.Contains('=')).Select(line => new StringName(line[..line.IndexOf('=')])).ToHashSet();
    private static readonly HashSet<StringName> Pressed = [], JustPressed = [], JustReleased = [];

    private static bool Exists(StringName action)
    {
        var exists = Actions.Contains(action);
        if (!exists)
            Console.Error.WriteLine($"ERROR: The InputMap action \"{action}\" doesn't exist.");
        return exists;
    }

    public static void ActionPress(StringName action)
    {
        if (Exists(action) && Pressed.Add(action))
            JustPressed.Add(action);
    }

    public static void ActionRelease(StringName action)
    {
        if (Exists(action) && Pressed.Remove(action))
            JustReleased.Add(action);
    }

    public static bool IsActionPressed(StringName action) => Exists(action) && Pressed.Contains(action);
    public static bool IsActionJustPressed(StringName action) => Exists(action) && JustPressed.Contains(action);
    public static bool IsActionJustReleased(StringName action) => Exists(action) && JustReleased.Contains(action);

    public static float GetAxis(StringName negativeAction, StringName positiveAction) =>
        (IsActionPressed(positiveAction) ? 1 : 0) - (IsActionPressed(negativeAction) ? 1 : 0);

    internal static void EndFrame()
    {
        JustPressed.Clear();
        JustReleased.Clear();
    }
}

public readonly struct Callable(GodotObject target, StringName method)
{
    public object Call(params object[] args) => target.GetType()
        .GetMethod(method.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!.Invoke(target, args);
}

public class GodotObject
{
    private readonly List<(StringName Signal, Callable Callable)> _connections = [];

    /// <summary>Sets a member by its C# name, private ones too, as loading a scene does.</summary>
    public void Set(StringName property, object value)
    {
        const BindingFlags members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        // An unknown name throws here, where Godot's Set leaves the object unchanged.
        if (GetType().GetProperty(property.Name, members) is { } member)
            member.SetValue(this, value);
        else
            GetType().GetField(property.Name, members)!.SetValue(this, value);
    }

    public void Connect(StringName signal, Callable callable) => _connections.Add((signal, callable));

    public void EmitSignal(StringName signal, params object[] args)
    {
        foreach (var connection in _connections.Where(c => c.Signal == signal).ToList())
            connection.Callable.Call(args);
    }
}

public class Resource : GodotObject;
public class Texture2D : Resource;
public class Shape2D : Resource;
public class RectangleShape2D : Shape2D
{
    public Vector2 Size { get; set; }
}

public class Node : GodotObject
{
    private readonly List<Node> _children = [];
    private Node _parent;
    private bool _isReady;
    internal bool IsQueuedForDeletion { get; private set; }

    public virtual void _Ready() { }
    public virtual void _Process(double delta) { }
    public virtual void _PhysicsProcess(double delta) { }

    public Node GetParent() => _parent;
    public List<Node> GetChildren() => [.. _children];
    public bool IsInsideTree() => this is Window || _parent?.IsInsideTree() == true;
    /// <summary>
    /// The node is only detached by the next RunFrame and is never freed, unlike Godot, which frees
    /// it.
    /// </summary>
    public void QueueFree() => IsQueuedForDeletion = true;

    /// <summary>
    /// A node that already has a parent is added again without an error here, while Godot refuses
    /// and reports one.
    /// </summary>
    public void AddChild(Node node)
    {
        node._parent = this;
        _children.Add(node);
        if (IsInsideTree())
            node.EnterTree();
    }

    public void RemoveChild(Node node)
    {
        _children.Remove(node);
        node._parent = null;
    }

    /// <summary>Readies the children before their parent, each node once.</summary>
    private void EnterTree()
    {
        foreach (var child in GetChildren())
            child.EnterTree();
        if (!_isReady)
            _Ready();
        _isReady = true;
    }

    /// <summary>This node and all below it, in tree order.</summary>
    internal IEnumerable<Node> Subtree() => _children.SelectMany(child => child.Subtree()).Prepend(this);
}

public class Window : Node;

public class Timer : Node
{
    private double _timeLeft;
    public double WaitTime { get; set; } = 1;
    public bool OneShot { get; set; }
    public void Start(double timeSec = -1) => _timeLeft = timeSec > 0 ? timeSec : WaitTime;
    public void Stop() => _timeLeft = 0;
    public bool IsStopped() => _timeLeft <= 0;

    internal void Tick(double delta)
    {
        if (_timeLeft > 0 && (_timeLeft -= delta) <= 0)
            _timeLeft = OneShot ? 0 : WaitTime;
    }
}

public class Node2D : Node
{
    public Vector2 Position { get; set; }
    public float Rotation { get; set; }
    /// <summary>
    /// Parents' Rotation and scale are ignored here, unlike Godot, which applies the whole parent
    /// transform.
    /// </summary>
    public Vector2 GlobalPosition => GetParent() is Node2D parent ? parent.GlobalPosition + Position : Position;
}

public class Sprite2D : Node2D
{
    public Texture2D Texture { get; set; }
    public bool FlipH { get; set; }
}

public class AnimatedSprite2D : Node2D
{
    public bool FlipH { get; set; }
    public StringName Animation { get; set; }
    public void Play(StringName name) => Animation = name;
}

public class Camera2D : Node2D;

/// <summary>Holds a rectangle around its global position.</summary>
public class CollisionShape2D : Node2D
{
    public Shape2D Shape { get; set; }
    private Vector2 HalfSize => ((RectangleShape2D)Shape).Size * 0.5f;
    internal float Top => GlobalPosition.Y - HalfSize.Y;
    internal bool Spans(float x) => Math.Abs(x - GlobalPosition.X) <= HalfSize.X;
    internal bool Contains(Vector2 point) => Spans(point.X) && Math.Abs(point.Y - GlobalPosition.Y) <= HalfSize.Y;
}

public class StaticBody2D : Node2D;

public class Area2D : Node2D
{
    private readonly HashSet<Node2D> _bodies = [];

    /// <summary>Emits "body_entered" once when the body comes inside.</summary>
    internal void Overlap(CharacterBody2D body)
    {
        // A body that leaves is dropped silently, with no "body_exited" signal, unlike Godot.
        if (!GetChildren().OfType<CollisionShape2D>().Any(shape => shape.Contains(body.GlobalPosition)))
            _bodies.Remove(body);
        else if (_bodies.Add(body))
            EmitSignal("body_entered", body);
    }
}

public class CharacterBody2D : Node2D
{
    private bool _isOnFloor;
    public Vector2 Velocity { get; set; }
    /// <summary>
    /// Gravity is fixed at Godot's default 2D value here, while Godot reads the project setting and
    /// any gravity areas.
    /// </summary>
    public Vector2 GetGravity() => new(0, 980);
    public bool IsOnFloor() => _isOnFloor;

    /// <summary>The stand-in world has floors only, so no body ever touches a wall.</summary>
    public bool IsOnWallOnly() => false;

    /// <summary>
    /// Moves by one physics step and stops on the top edge of a StaticBody2D's rectangle that the
    /// move crosses from above.
    /// </summary>
    public bool MoveAndSlide()
    {
        var step = Velocity * (float)SceneTree.PhysicsDelta;
        var from = GlobalPosition;
        var to = from + step;
        Node world = this;
        while (world.GetParent() is { } parent)
            world = parent;
        var floor = world.Subtree().OfType<CollisionShape2D>()
            .Where(shape => shape.GetParent() is StaticBody2D && shape.Spans(to.X) && from.Y <= shape.Top && to.Y >= shape.Top)
            .MinBy(shape => shape.Top);
        _isOnFloor = floor is not null;
        if (_isOnFloor)
        {
            step.Y = floor.Top - from.Y;
            Velocity = Velocity with { Y = 0 };
        }
        Position += step;
        return _isOnFloor;
    }
}

/// <summary>The engine's main loop over the node tree under Root, at a fixed 1/60 s a frame.</summary>
public class SceneTree
{
    public const double PhysicsDelta = 1.0 / 60;
    public Window Root { get; } = new();

    /// <summary>Runs one frame: physics, area overlaps, timers, process, queued frees, input.</summary>
    public void RunFrame()
    {
        var nodes = Root.Subtree().ToList();
        nodes.ForEach(node => node._PhysicsProcess(PhysicsDelta));
        foreach (var area in nodes.OfType<Area2D>())
        foreach (var body in nodes.OfType<CharacterBody2D>())
            area.Overlap(body);
        foreach (var timer in nodes.OfType<Timer>())
            timer.Tick(PhysicsDelta);
        nodes.ForEach(node => node._Process(PhysicsDelta));
        foreach (var node in nodes.Where(node => node.IsQueuedForDeletion))
            node.GetParent()?.RemoveChild(node);
        Input.EndFrame();
    }
}
