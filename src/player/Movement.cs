/*
 * Each physics tick copies the body's velocity, applies the gravity, jump and horizontal steps
 * only when their public flags are true, then writes the velocity back and calls MoveAndSlide. The
 * flags start false, so states switch them on to decide what the player can do. Jumping uses three
 * one-shot child timers made in _Ready: a coyote window after leaving the floor, a buffer that
 * keeps an early press alive, and a bonus window that lowers gravity while Jump is held.
 */
using Godot;
using System;

namespace RENTARIA.scripts.player;

public partial class Movement : Node
{
	[ExportCategory("Dependencies")]
	[Export] private CharacterBody2D _characterBody2D;
	[Export] private AnimatedSprite2D _animatedSprite2D;
	[Export] private MaskManagement _maskManagement;
	private Timer _coyoteTimer;
	private bool _coyoteTimeActivated;
	private Timer _jumpBufferTimer;
	private Timer _jumpSizeBonusTimer;

	[ExportCategory("Settings")]
	[Export] private float _speed = 300.0f;
	[Export] private float _runningMultiplier = 1.5f;
	[ExportSubgroup("Jumping Settings")]
	[Export] private float _jumpVelocity = -400.0f;
	[Export] private float _baseGravityStrength = 1.5f;
	[Export(PropertyHint.Range, "0.01,0.18")] private double _jumpBuffersTimeLength = 0.18;
	[Export(PropertyHint.Range, "0.01,0.24")] private double _variableJumpSizeTimeLength = 0.18;
	/// <summary>
	/// During the bonus window gravity is divided by this value, so 1.5 gives two thirds of normal
	/// gravity and 3.0 gives one third.
	/// </summary>
	[Export(PropertyHint.Range, "1.5,3.0")] private float _variableJumpSizeMagnitude = 1.5f;

	public bool IsGravityEnabled { get; set; } = false;
	public bool CanJump { get; set; } = false;
	public bool CanMoveHorizontally { get; set; } = false;
	private float _jumpSizeGravityMultiplier = 1f;

	public override void _Ready()
	{
		_coyoteTimer = CreateJumpTimer(_jumpBuffersTimeLength);
		_jumpBufferTimer = CreateJumpTimer(_jumpBuffersTimeLength);
		_jumpSizeBonusTimer = CreateJumpTimer(_variableJumpSizeTimeLength);
	}
	public override void _PhysicsProcess(double delta)
	{
		Vector2 velocity = _characterBody2D.Velocity;
		if (_characterBody2D.IsOnWallOnly())
		{
			GD.Print("Climbable!!");
		}
		// Gravity is applied before the jump step, so a multiplier that HandleJump changes only
		// affects the next tick's gravity.
		if (IsGravityEnabled)
		{
			HandleGravity(delta, ref velocity);
		}
		if (CanJump)
		{
			HandleJump(delta, ref velocity);
		}
		if (CanMoveHorizontally)
		{
			HandleHorizontalMovement(delta, ref velocity);
		}
		_characterBody2D.Velocity = velocity;
		_characterBody2D.MoveAndSlide();
	}
	private void HandleHorizontalMovement(double delta, ref Vector2 velocity)
	{
		var currentRunningMultiplier = Input.IsActionPressed("Run") ? _runningMultiplier : 1f;
		var axis = Input.GetAxis("Left", "Right");
		axis *= currentRunningMultiplier;
		StringName targetAnimation;
		if (axis != 0f)
		{
			velocity.X = axis * _speed;
			targetAnimation = "walking";
			_animatedSprite2D.FlipH = axis < 0;
			_maskManagement.FlipMask = axis < 0;
		}
		else
		{
			// Slows down by up to _speed per tick from the body's current X speed: running at 300
			// * 1.5 = 450 drops to 150 and then to 0, so the player stops within two ticks.
			velocity.X = Mathf.MoveToward(_characterBody2D.Velocity.X, 0, _speed);
			targetAnimation = "idling";
		}
		_animatedSprite2D.Play(targetAnimation);
	}
	private void HandleGravity(double delta, ref Vector2 velocity)
	{
		velocity += _characterBody2D.GetGravity() * _baseGravityStrength * _jumpSizeGravityMultiplier * (float)delta;
	}
	private void HandleJump(double delta, ref Vector2 velocity)
	{
		if (_characterBody2D.IsOnFloor())
		{
			if (_coyoteTimeActivated)
			{
				_coyoteTimeActivated = false;
				_coyoteTimer.Stop();
			}
		}
		else
		{
			// The flag makes the coyote timer start only once, on the first airborne tick, instead
			// of restarting every frame.
			if (!_coyoteTimeActivated)
			{
				_coyoteTimeActivated = true;
				_coyoteTimer.Start();
			}
		}
		if (Input.IsActionJustPressed("Jump") || !_jumpBufferTimer.IsStopped())
		{
			if (_characterBody2D.IsOnFloor() || !_coyoteTimer.IsStopped())
			{
				_coyoteTimeActivated = true; // when jumping, the timer must be stopped when leaving the floor
				_coyoteTimer.Stop();
				_jumpBufferTimer.Stop();
				velocity.Y = _jumpVelocity;
				_jumpSizeGravityMultiplier = 1 / _variableJumpSizeMagnitude;
				_jumpSizeBonusTimer.Start();
			}
			else if (_jumpBufferTimer.IsStopped())
			{
				_jumpBufferTimer.Start();
			}
		}
		if (_jumpSizeBonusTimer.IsStopped())
		{
			_jumpSizeGravityMultiplier = 1f;
		}
		else if (Input.IsActionJustReleased("Jump"))
		{
			_jumpSizeBonusTimer.Stop();
		}
	}
	private Timer CreateJumpTimer(double length)
	{
		// One-shot means IsStopped turns true once the time runs out, and the timer must be added
		// as a child so that it runs.
		var timer = new Timer();
		timer.WaitTime = length;
		timer.OneShot = true;
		AddChild(timer);
		return timer;
	}
}
