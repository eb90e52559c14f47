using System;
using System.Drawing;
using System.Timers;
using CommonRefactor.Base.Threading;
using Timer = System.Timers.Timer;

namespace PelteMex.Core
{
	/// <summary>
	/// Class for animating dragging and dropping of an object such as after a finger swipe across the screen.
	/// For more information about writing a vector animator: see VectorAnimation.cs.
	/// </summary>
	public class Dragimator : VectorAnimation, IDisposable
	{
		#region Fields
		private const int _ticsPerSec = 1000;
		#endregion
		#region Protected Fields
		protected IAnimatable _animatable;
		protected Timer _timer;
		protected bool _xEnabled;
		protected bool _yEnabled;
		protected object _tag;
		protected PointF _startValue;
		private bool _disposed = false;		// Used in Dispose, to track if we have been disposed.
		#endregion
		#region Public Events

		/// <summary>Delegate for the event that is triggered when an animation finishes.</summary>
		public delegate void EndAnimatingHandler(AnimResult result);

		/// <summary>The event that is triggered when an animation finishes.</summary>
		public event EndAnimatingHandler AnimationDone;

		#endregion
		#region Public Properties

		/// <summary>Gets and sets a Point whose components represent the distance the drag point must move before dragging starts.</summary>
		public Point PosThreshold { get; set; }

		/// <summary>Gets and sets a PointF whose components represent the minimum velocity for an animated drag to be allowed.</summary>
		public PointF MinVelocity { get; set; }

		/// <summary>Gets and sets a PointF whose components represent the maximum velocity for any animated drag.</summary>
		public PointF MaxVelocity { get; set; }

		/// <summary>Gets and sets a PointF whose components represent the decelleration for animated drag mode.</summary>
		public PointF Deceleration { get; set; }

		#endregion

		#region Constructors

		// Private constructor to prevent its use, because a Dragimator must have an associated IAnimatable object.
		private Dragimator()
		{
		}

		/// <summary>Constructor. Sets the default drag threshold, velocity limits and deceleration.
		/// We want to make sure we have a timer right away, even if StartAnimating isn't called right away, so set it up here.</summary>
		public Dragimator(IAnimatable animatable)
		{
			this._animatable = animatable;

			_status = AnimStatus.None;
			_tag = null;

			PosThreshold = new Point(3, 3);
			MinVelocity = new PointF(100, 100);
			MaxVelocity = new PointF(10000, 10000);
			Deceleration = new PointF(1000, 1000);

			_timer = new Timer();
			_timer.SynchronizingObject = new SynchronizationContextInvoke(_timer);
			// Only do ~30 tics per second because the rendering can't keep up with 60 tics, but also we don't want
			// 10 tics so faster velocities won't be too jerky. Ideally we would modify velocity to account for fewer
			// tics per second to make the animation more smooth and constant.
			_timer.Interval = 33;
			_timer.Elapsed += Timer_Elapsed;
		}
		#endregion
		#region Public Methods

		/// <summary>
		/// Animate to the indicated location in the indicated time using AnimatableObject.AnimatableValue getting or setting,
		/// after stopping any current animation. All animation is done using this method, but is
		/// triggered to completion when Dragimator.DragAnimate is called.
		/// </summary>
		public bool AnimateTo(Point p, float sec, AnimFlag flags)
		{
			return AnimateTo(p, sec, flags, null);
		}

		/// <summary>
		/// Animate to the indicated location in the indicated time using AnimatableObject.AnimatableValue getting or setting,
		/// after stopping any current animation, with a specified tag. All animation is done using this method, but is
		/// triggered to completion when Dragimator.DragAnimate is called.
		/// </summary>
		public bool AnimateTo(Point p, float sec, AnimFlag flags, object tag)
		{
			Stop();

			// The animatable's current value is captured before MoveTo so the start/target
			// comparison and the later relative positioning both use the pre-animation value.
			_startValue = (PointF)_animatable.AnimatableValue;
			if (_startValue.X == p.X && _startValue.Y == p.Y)
				return false;

			_tag = tag;
			_xEnabled = _yEnabled = true;

			// MoveTo is assumed to reset _start/_cur, so they are reassigned afterwards; moving
			// these two lines above MoveTo would lose the start value.
			MoveTo(p, sec, flags);
			_start = _startValue;
			_cur = _start;

			StartAnimating();
			return true;
		}

		/// <summary>Prepare for a drag animation. Right after calling this, DragPos must be called.</summary>
		/// <param name="p">The position being dragged</param>
		/// <param name="bEnableX">True if dragging includes the horizontal direction</param>
		/// <param name="bEnableY">True if dragging includes the vertical direction</param>
		public bool DragStart(Point p, bool bEnableX, bool bEnableY)
		{
			Stop();

			_xEnabled = bEnableX;
			_yEnabled = bEnableY;
			// _start is the pointer position where the drag began and _startValue the animatable
			// value at that moment; SetPosition with absolute=false offsets from both.
			_cur = _start = p;
			_startValue = (PointF)_animatable.AnimatableValue;
			_velocity.X = _velocity.Y = 0;
			_startTic = Environment.TickCount;
			AddStatus(AnimStatus.DragStarted);

			return true;
		}

		/// <summary>
		/// Drag the item to the indicated position. If not enough movement has occurred to move from pending drag to regular drag, don't update.
		/// </summary>
		public bool DragPos(Point p)
		{
			// Quick sanity check.
			if (!HasStatus(AnimStatus.DragStarted) || HasStatus(AnimStatus.Running))
				return false;

			// Still pending, so check if we've gone far enough to actually start dragging.
			if (!HasStatus(AnimStatus.DragMoved))
			{
				// The threshold must be exceeded strictly: with the default of 3, a move of
				// exactly 3 pixels on either axis still leaves the drag pending.
				if (Math.Abs(p.X - _start.X) > PosThreshold.X || Math.Abs(p.Y - _start.Y) > PosThreshold.Y)
					AddStatus(AnimStatus.DragMoved);
			}

			if (HasStatus(AnimStatus.DragMoved))
			{
				// We don't want too small of time intervals for computing velocity, because
				// that makes the velocity go super super high, which isn't what we want.
				// It can become what we want though because velocity is only used in respect to other velocities.
				int ticNow = Environment.TickCount;
				// TickCount wraps after about 24.9 days; the int subtraction still yields the
				// right small difference across the wrap.
				float deltaMs = (float)(ticNow - _startTic);
				// Clamping to 33 ms, the timer interval, caps the computed velocity: a 10 pixel
				// move reported 2 ms apart gives 10 / 0.033 = about 303 px/s instead of 5000 px/s.
				if (deltaMs < 33f)
					deltaMs = 33f;

				float deltaSec = deltaMs / _ticsPerSec;
				// Velocity uses the distance since the previous DragPos call, not since DragStart,
				// so it reflects the most recent motion that a fling should continue.
				_velocity.X = _xEnabled ? (p.X - _cur.X) / deltaSec : 0;
				_velocity.Y = _yEnabled ? (p.Y - _cur.Y) / deltaSec : 0;
				// Relative mode moves the value opposite to the pointer: dragging right by 20
				// lowers the value by 20 from _startValue.
				SetPosition(p.X, p.Y, false);
				_startTic = ticNow;
			}

			return true;
		}

		/// <summary>
		/// Set all movement to animate at the velocity computed to exit from a drag operation that has happened throughout the window based on how fast it moved.
		/// Sets on the basis of any velocity that was computed for the dragged item. Calls with a null tag.
		/// </summary>
		public bool DragAnimate()
		{
			return DragAnimate(_velocity, null);
		}

		/// <summary>
		/// Set all movement to animate at the velocity computed to exit from a drag operation with a specified tag that has happened throughout the window based on how fast it moved.
		/// Sets on the basis of any velocity that was computed for the dragged item.
		/// </summary>
		public bool DragAnimate(object tag)
		{
			return DragAnimate(_velocity, tag);
		}

		/// <summary>
		/// Animate to with the indicated velocity and specified tag. Please only use for window expansion
		/// because animated drag velocity animation is not perfect.
		/// </summary>
		public bool DragAnimate(PointF velocity, object tag)
		{
			// Clearing DragMoved first means any later DragPos calls are ignored once running,
			// because Running is checked before it.
			RemoveStatus(AnimStatus.DragMoved);
			_flags = AnimFlag.Normal;
			_velocity = velocity;
			_tag = tag;

			// Only animate if we're fast enough.
			if (Math.Abs(_velocity.X) >= MinVelocity.X || Math.Abs(_velocity.Y) >= MinVelocity.Y)
			{
				if (_velocity.X > MaxVelocity.X)
					_velocity.X = MaxVelocity.X;
				else if (_velocity.X < -MaxVelocity.X)
					_velocity.X = -MaxVelocity.X;
				if (_velocity.Y > MaxVelocity.Y)
					_velocity.Y = MaxVelocity.Y;
				else if (_velocity.Y < -MaxVelocity.Y)
					_velocity.Y = -MaxVelocity.Y;

				// The fling restarts from a zero origin with a fresh _startValue, so positions in
				// UpdateDragAnimate are offsets travelled since the release.
				_start.X = _start.Y = 0;
				_cur = _start;
				_startValue = (PointF)_animatable.AnimatableValue;
				_startTic = Environment.TickCount;

				StartAnimating();

			}
			// Just keep it as it is if too slow.
			else
			{
				// Stop clears all status bits, including DragStarted, and no AnimationDone event
				// is raised for a too-slow release.
				Stop();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Stop the dragging animation currently in effect and don't set any _status flags.
		/// </summary>
		public void Stop()
		{
			_timer.Stop();
			_status = AnimStatus.None;
		}
		#endregion

		#region Protected methods
		/// <summary>
		/// Set the indicated point on the screen (meaning the region and zoom) using AnimatableObject.SetCurrent.
		/// start and cur represent the moving target.
		/// </summary>
		protected override bool SetPosition(float x, float y)
		{
			return SetPosition(x, y, true);
		}

		/// <summary>
		/// Calls Dragimator.EndAnimating, IAnimatable.AnimatableDone and raises AnimationDone event to inform interested parties that the animation is done.
		/// </summary>
		protected override void EndAnimating(AnimResult result)
		{
			// Stop must run before the callbacks so a handler that starts a new animation is not
			// cancelled by a later status reset.
			Stop();
			_animatable.AnimatableDone(result, _tag);
			SendAnimationDoneEvent(result);
		}
		#endregion
		#region Private methods
		/// <summary>
		/// Set the status to Running and create and start the timer for the animation.
		/// </summary>
		private void StartAnimating()
		{
			_timer.Start();
			AddStatus(AnimStatus.Running);
		}

		private bool _inDragTimer;

		/// <summary>
		/// Raise the AnimationDone event when the animation ends, passing the result that indicates how the animation stopped.
		/// </summary>
		private void SendAnimationDoneEvent(AnimResult result)
		{
			AnimationDone?.Invoke(result);
		}

		/// <summary>
		/// Continue the dragging animation in effect if any.
		/// </summary>
		private void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// The guard drops a tick if a previous handler is still running; it is a plain bool,
			// so it relies on the synchronizing object delivering ticks on one thread.
			if (_inDragTimer)	// Go when the current one is done, it's okay to skip a timer interval.
				return;

			_inDragTimer = true;

			// DragStarted stays set through a fling, so flings use UpdateDragAnimate while
			// AnimateTo uses the base class Update.
			if (HasStatus(AnimStatus.DragStarted))
				UpdateDragAnimate();
			else
				Update();

			_inDragTimer = false;
		}

		/// <summary>
		/// Update formula for all dragging animations.
		/// </summary>
		private void UpdateDragAnimate()
		{
			int ticNow = Environment.TickCount;
			float deltaMs = (float)(ticNow - _startTic);
			if (deltaMs < 33f)
				deltaMs = 33f;

			// Example with default deceleration 1000 and a 33 ms tick: each tick removes 33 px/s
			// from the speed on each enabled axis.
			float deltaSec = deltaMs / _ticsPerSec;

			// Handle decelleration.
			float velDecX = Deceleration.X * deltaSec;
			float velDecY = Deceleration.Y * deltaSec;
			if (_velocity.X > 0)
				velDecX *= -1;
			if (_velocity.Y > 0)
				velDecY *= -1;
			_startTic = ticNow;

			// Deceleration limit -- don't let velocity change signs.
			if (!_xEnabled || _velocity.X == 0 || (_velocity.X > 0 && _velocity.X + velDecX < 0) || (_velocity.X < 0 && _velocity.X + velDecX > 0))
				_velocity.X = 0;
			else
				_velocity.X += velDecX;
			if (!_yEnabled || _velocity.Y == 0 || (_velocity.Y > 0 && _velocity.Y + velDecY < 0) || (_velocity.Y < 0 && _velocity.Y + velDecY > 0))
				_velocity.Y = 0;
			else
				_velocity.Y += velDecY;

			float f = 1;
			deltaSec *= f;

			float curX = _cur.X + _velocity.X * deltaSec;
			float curY = _cur.Y + _velocity.Y * deltaSec;

			AnimResult result = AnimResult.Done;
			// Hitting a bound on both axes ends the fling at once with HitExtent by zeroing
			// velocity, which satisfies the stop test below.
			if (!SetPosition(curX, curY, false))
			{
				result = AnimResult.HitExtent;
				_velocity.X = _velocity.Y = 0;
			}

			// Rule to check for when the animation is done even though we haven't reached exactly 0 velocity in refraining from doing so above.
			float rule = 0.1f;

			// 0.1 px/s is the stopping threshold because the sign check above can leave a small
			// residual speed.
			if (Math.Abs(_velocity.X) < rule && Math.Abs(_velocity.Y) < rule)
				EndAnimating(result);
		}


		/// <summary>
		/// Explicitly set the current and target position based on its position as a ratio. Use this version
		/// when you don't want the offset to depend on another item.
		/// <param name="absolute">Can be set to false when you want the exact position with respect to start to be used, so adjust everything so it works that way using StartValue</param>
		/// </summary>
		private bool SetPosition(float x, float y, bool absolute)
		{
			Point minValue = _animatable.AnimatableMinValue;
			Point maxValue = _animatable.AnimatableMaxValue;


			// Disabled axes are pinned to the start coordinate, which gives zero offset in
			// relative mode.
			if (!_xEnabled)
				x = _start.X;
			if (!_yEnabled)
				y = _start.Y;

			_cur.X = x;
			_cur.Y = y;

			PointF pt;
			if (absolute)
				pt = new PointF(x, y);
			else
				pt = new PointF(_startValue.X - (x - _start.X),
					_startValue.Y - (y - _start.Y));

			// Bound the value.
			if (pt.X < minValue.X)
				pt.X = minValue.X;
			else if (pt.X > maxValue.X)
				pt.X = maxValue.X;
			if (pt.Y < minValue.Y)
				pt.Y = minValue.Y;
			else if (pt.Y > maxValue.Y)
				pt.Y = maxValue.Y;

			// The value is rounded to whole units; the clamped value is read back so the bound
			// test uses what the animatable actually accepted.
			_animatable.AnimatableValue = Point.Round(pt);
			var bounds = _animatable.AnimatableValue;

			// If we've hit the min or max, return false to indicate that.
			if (((bounds.X > minValue.X) && (bounds.X < maxValue.X)) ||
				((bounds.Y > minValue.Y) && (bounds.Y < maxValue.Y)))
			{
				return true;
			}
			return false;
		}
		#endregion
		#region Destructor/Dispose
		~Dragimator()
		{
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal in terms of
			// readability and maintainability.
			Dispose(false);
		}

		public void Dispose()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) below.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Only a Dispose call stops and releases the timer; the finalizer path just clears the
			// animatable reference.
			if (!_disposed)
			{
				if (disposing && _timer != null)
				{
					Stop();
					_timer.Dispose();
					_timer = null;
				}
			}
			_disposed = true;
			_animatable = null;
		}
		#endregion Destructor/Dispose
	}
}
