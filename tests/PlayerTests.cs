/*
 * Each test gets a fresh scene tree and player from Program.Build and drives them frame by frame,
 * pressing and releasing the static Input actions directly or through Program.Play. The tests then
 * check position, floor contact, animation, sprite flips, movement flags and the mask inventory.
 * Every frame lasts 1/60 s, which gives the px-per-frame numbers in the assertions.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;
using RENTARIA.scripts.mask;
using RENTARIA.scripts.player;
using RENTARIA.scripts.player.states;
using Xunit;

namespace RENTARIA.tests;

/// <summary>
/// Drives the example's node tree frame by frame. Input and Engine are static, so the tests of
/// this one class run one at a time.
/// </summary>
public class PlayerTests
{
    private readonly SceneTree _tree = new();
    private readonly Player _player;

    public PlayerTests()
    {
        // EditorHint is static, so it is reset here in case an earlier test turned it on.
        Engine.EditorHint = false;
        _player = Program.Build(_tree);
    }

    private float X => _player.Position.X;
    /// <summary>
    /// AnimatedSprite2D does not derive from Sprite2D, so these two lookups find different
    /// children.
    /// </summary>
    private AnimatedSprite2D Body => _player.GetChildren().OfType<AnimatedSprite2D>().First();
    private Sprite2D MaskSprite => _player.GetChildren().OfType<Sprite2D>().First();
    /// <summary>
    /// The level node is the root's only child, built by Program.Build.
    /// </summary>
    private IEnumerable<CollectableMask> Collectables => _tree.Root.GetChildren()[0].GetChildren().OfType<CollectableMask>();
    private string[] Inventory => _player.MaskManagement.MaskInventory.Select(mask => mask.Name).ToArray();

    [Fact]
    public void StartsInGroundState()
    {
        Assert.True(_player.Movement.CanJump && _player.Movement.CanMoveHorizontally);
        Assert.False(_player.Movement.IsGravityEnabled);
    }

    [Fact]
    public void WalksRunsTurnsAndStopsAtOnce()
    {
        Input.ActionPress("Right");
        _tree.RunFrame();
        // One frame of walking moves 5 px, and running adds 7.5 px (12.5 - 5), with no ramp-up in
        // either case.
        Assert.Equal(5, X, 3);
        Assert.Equal("walking", Body.Animation.Name);
        Input.ActionPress("Run");
        _tree.RunFrame();
        Assert.Equal(12.5, X, 3);
        Input.ActionRelease("Run");
        Input.ActionRelease("Right");

        // Left moves 5 px back from 12.5 to 7.5 at once, and the release frame adds no drift, so
        // the player stops at once.
        Program.Play(_tree, ["Left"]);
        Assert.Equal(7.5, X, 3);
        Assert.Equal("idling", Body.Animation.Name);
        Assert.True(Body.FlipH && MaskSprite.FlipH && MaskSprite.Position.X < 0 && MaskSprite.Rotation > 0);
        Program.Play(_tree, ["Right"]);
        Assert.False(Body.FlipH || MaskSprite.FlipH || MaskSprite.Position.X < 0 || MaskSprite.Rotation > 0);
    }

    /// <summary>Jumps from the floor holding Jump for some frames, and gives the highest point.</summary>
    private float JumpPeak(int heldFrames)
    {
        // One empty frame lands the player on the first floor, whose top is at y 0.
        Program.Play(_tree, []);
        Input.ActionPress("Jump");
        var peak = 0f;
        // 90 frames, or 1.5 s, leave time to come back down and land.
        for (var frame = 0; frame < 90; frame++)
        {
            if (frame == heldFrames)
                Input.ActionRelease("Jump");
            _tree.RunFrame();
            // Up is negative y, so the highest point is the smallest y.
            peak = System.Math.Min(peak, _player.Position.Y);
            if (frame == 1)
                Assert.True(_player.Movement.IsGravityEnabled);
        }
        Assert.True(_player.IsOnFloor());
        Assert.False(_player.Movement.IsGravityEnabled);
        return peak;
    }

    [Fact]
    public void HeldJumpRisesHigherThanTappedJump()
    {
        var tapped = JumpPeak(1);
        // A one-frame tap peaks more than 40 px up, and holding Jump for 20 frames peaks at least
        // 10 px higher than that.
        Assert.True(tapped < -40);
        Assert.True(JumpPeak(20) < tapped - 10);
    }

    private static bool JumpsAfterLeavingLedge(int framesInAir)
    {
        var tree = new SceneTree();
        var player = Program.Build(tree);
        // One Right frame takes x from 398 to 403, past the first floor's right edge at 400, so
        // the player starts falling toward the lower floor.
        player.Position = new Vector2(398, 0);
        Program.Play(tree, []);
        Program.Play(tree, ["Right"]);
        Program.Play(tree, [], framesInAir);
        Program.Play(tree, ["Jump"]);
        // A rising velocity after the jump frames means the late jump was accepted.
        return player.Velocity.Y < 0;
    }

    [Fact]
    public void CoyoteTimeAndJumpBuffer()
    {
        Assert.True(JumpsAfterLeavingLedge(3));
        Assert.False(JumpsAfterLeavingLedge(15));

        Program.Play(_tree, ["Jump"]);
        // Waits until the player is falling and within 15 px of the floor. Jump is then pressed in
        // the air, so landing only happens after the press.
        for (var frame = 0; frame < 60 && (_player.Velocity.Y <= 0 || _player.Position.Y < -15); frame++)
            _tree.RunFrame();
        Program.Play(_tree, ["Jump"]);
        Program.Play(_tree, [], 5);
        // Being above y -5 and off the floor 5 frames later shows the buffered press made the
        // player jump on landing.
        Assert.True(_player.Position.Y < -5 && !_player.IsOnFloor());
    }

    [Fact]
    public void DisabledMovementStopsUntilReset()
    {
        Program.Play(_tree, []);
        Input.ActionPress("Right");
        _tree.RunFrame();
        _player.StateMachine.ChangeToState<DisabledMovementState>();
        _tree.RunFrame();
        Input.ActionRelease("Right");
        // The one Right frame before the switch moved the player 5 px; while movement is disabled,
        // holding Right for 5 more frames keeps x at 5.
        Program.Play(_tree, ["Right"], 5);
        Assert.Equal(5, X, 3);

        Program.Play(_tree, ["ResetLevel"]);
        Program.Play(_tree, ["Right"]);
        // After ResetLevel, one Right frame moves 5 px again, from 5 to 10.
        Assert.Equal(10, X, 3);
    }

    [Fact]
    public void PicksUpEachMaskNameOnce()
    {
        // 70 frames at 5 px reach x 350, passing the masks at 150 and 300 but not the one at 600
        // on the lower floor.
        Program.Play(_tree, ["Right"], 70);
        Assert.Equal(["Fire", "Ice"], Inventory);
        Assert.Single(Collectables);

        _player.Position = new Vector2(600, 200);
        _tree.RunFrame();
        // Standing on the second Fire mask adds no duplicate name, and that collectable stays in
        // the level.
        Assert.Equal(2, Inventory.Length);
        Assert.Single(Collectables);
    }

    private string Cycle(string action)
    {
        Program.Play(_tree, [action]);
        // The sprite's texture follows the equipped mask; both are null when none is equipped.
        Assert.Same(_player.MaskManagement.EquippedMask?.Thumbnail, MaskSprite.Texture);
        return _player.MaskManagement.EquippedMask?.Name ?? "none";
    }

    [Fact]
    public void CyclesThroughOwnedMasksAndNone()
    {
        Program.Play(_tree, ["Right"], 70);
        // Cycling right runs in inventory order and then to no mask before wrapping; cycling left
        // runs the reverse way.
        Assert.Equal(["Fire", "Ice", "none", "Fire"], Enumerable.Repeat("MaskMenuRight", 4).Select(Cycle));
        Assert.Equal(["none", "Ice", "Fire", "none"], Enumerable.Repeat("MaskMenuLeft", 4).Select(Cycle));

        Cycle("MaskMenuRight");
        var fire = _player.MaskManagement.EquippedMask;
        // Equipping a mask that is not in the inventory changes nothing, and adding another mask
        // named Ice does not grow the inventory.
        _player.MaskManagement.EquipMask(new Mask("Ice", "", new Texture2D()));
        _player.MaskManagement.AddMask(new Mask("Ice", "", new Texture2D()));
        Assert.Same(fire, _player.MaskManagement.EquippedMask);
        Assert.Same(fire.Thumbnail, MaskSprite.Texture);
        Assert.Equal(2, Inventory.Length);
    }

    [Fact]
    public void EditorRefreshesThumbnailAndCollectsNothing()
    {
        var collectable = Collectables.First();
        var mask = new Mask("Wind", "", new Texture2D());
        collectable.Set("Mask", mask);
        mask.Thumbnail = new Texture2D();
        _tree.RunFrame();
        // Outside the editor, a frame does not copy a changed thumbnail onto the collectable.
        Assert.NotSame(mask.Thumbnail, collectable.Texture);

        Engine.EditorHint = true;
        _tree.RunFrame();
        Assert.Same(mask.Thumbnail, collectable.Texture);
        _player.Position = collectable.Position;
        _tree.RunFrame();
        // In editor mode, a player standing on a collectable picks nothing up, and all three
        // collectables remain.
        Assert.Empty(Inventory);
        Assert.Equal(3, Collectables.Count());
    }
}
