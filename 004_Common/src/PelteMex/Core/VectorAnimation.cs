using System;
using System.Drawing;

namespace PelteMex.Core;

/// <summary>
/// Utility class for handling animated vector values (position, rotation or scale).
/// Values are Update()ed every timer tick.
/// The destination value is passed at construction, or by calling MoveTo().
/// MoveBy() and MoveTo() take an animation time, in seconds.
/// The animation time is not guaranteed to be exact, but is guaranteed to have finished by the destination time, if
/// Update() is called every timer tick.
/// This means it will take 'less-or-equal' X seconds, never more.
/// This is because there are numerous side effects that can slow down animation time - virtualization delays, delays 
/// from repaints causing time misalignments...
/// </summary>
public class VectorAnimation
{
    /// <summary>
    /// Position starts and goals are 2D points; rotation uses both components with the same value.
    /// </summary>
    protected PointF _start;    // start point
    protected PointF _cur;      // current point
    protected PointF _goal;     // end point
    protected PointF _velocity; // spring velocity
    protected AnimStatus _status;
    protected int _startTic;    // animation start time (tick counts)
    protected int _endTic;      // animation end time (tick counts)
    protected int _totalTics;   // total duration (tick counts)
    protected AnimFlag _flags;    // animation flags
    protected int _delay;       // delay time before beginning animation (milliseconds)
    /// <summary>
    /// Values 0 or below mean there is no loop limit.
    /// </summary>
    protected int _numLoops;    // if animation is looping, number of loops to do (-1=infinite)
    protected int _curLoop;     // current loop
    protected bool _springing;  // if the Spring is flagged, this switches to TRUE after realching the goal
    protected float _springConst = 300f;    // spring velocity/force
    protected float _springDamping = 10f;   // spring damping
    protected float _springEpsilon = 0.9f;   // epsilon at which to stop
    #region Properties
    public AnimStatus Status => _status;
    public PointF Current => _cur;
    public int Loops
    {
        get => _numLoops;
        set => _numLoops = value;
    }
    public int Delay
    {
        get => _delay;
        set => _delay = value;
    }
    public float SpringConstant
    {
        get => _springConst;
        set => _springConst = value;
    }
    public float SpringDamping
    {
        get => _springDamping;
        set => _springDamping = value;
    }
    public float SpringEpsilon
    {
        get => _springEpsilon;
        set => _springEpsilon = value;
    }
    #endregion
    #region Methods
    public VectorAnimation Clone()
    {
        return new VectorAnimation
        {
            _numLoops = _numLoops,
            _delay = _delay,
            _springConst = _springConst,
            _springDamping = _springDamping,
            _cur = _cur
        };
    }

    #region Constructors
    public VectorAnimation() : this(new PointF(0, 0))
    {
    }

    public VectorAnimation(PointF start)
    {
        _start = start;
        _cur = start;
    }
    #endregion

    /// <summary>
    /// Checks to see if the current animation has set the passed flag
    /// </summary>
    /// <param name="flags"></param>
    /// <returns></returns>
    public bool HasFlag(AnimFlag flags) => (_flags & flags) != 0;

    /// <summary>
    /// Checks the status.  See if the current animation has the given status set
    /// </summary>
    /// <param name="status"></param>
    /// <returns></returns>
    public bool HasStatus(AnimStatus status) => (_status & status) != 0;

    /// <summary>
    /// Starts the point animating, where the delta is given relative to the current point
    /// </summary>
    /// <param name="delta">Displacement vector</param>
    /// <param name="fSeconds">Duration in seconds</param>
    /// <param name="flags">Animation flags</param>
    public void MoveBy(PointF delta, float fSeconds, AnimFlag flags)
    {
        _status = AnimStatus.None;
        _flags = flags;
        _curLoop = 0;
        // The animation starts from the current point, so calling this during a running animation
        // continues from where it is.
        _start = _cur;
        _goal = _cur;
        _springing = false;

        _goal = new PointF(_goal.X + delta.X, _goal.Y + delta.Y);

        // A zero delta leaves the status at None and changes nothing else.
        if (_goal == _cur)  // Same point, no animation needed
            return;

        if (fSeconds > 0)   // animation
        {
            _startTic = Environment.TickCount;
            // Tick counts are milliseconds, so 1.5 seconds gives 1500 ticks.
            _totalTics = (int)(fSeconds * 1000); // convert from seconds to tics (milli-seconds)
            _endTic = _startTic + _totalTics;
            _status = AnimStatus.Running;
            // A pending delay flags a change at once, so the caller sees activity before movement
            // begins.
            if (_delay > 0)
                _status |= AnimStatus.VectorChanged;
        }
        else // immediate (no animation)
        {
            // A duration of 0 or less jumps straight to the goal and never sets Running.
            _cur = _goal;
            _status = AnimStatus.VectorChanged;
        }
    }   // MoveBy()

    public void MoveBy(float fX, float fY, float fSeconds, AnimFlag flags)
    {
        var pt = new PointF(fX, fY);
        MoveBy(pt, fSeconds, flags);
    }

    /// <summary>
    /// Starts the point animating, where the destination is given
    /// </summary>
    /// <param name="pt">Destination</param>
    /// <param name="fSeconds">Duration in seconds</param>
    /// <param name="flags">Animation flags</param>
    public void MoveTo(PointF pt, float fSeconds, AnimFlag flags) => MoveBy(new PointF(pt.X - _cur.X, pt.Y - _cur.Y), fSeconds, flags);

    public void MoveTo(float fX, float fY, float fSeconds, AnimFlag flags)
    {
        var pt = new PointF(fX, fY);
        MoveTo(pt, fSeconds, flags);
    }

    /// <summary>
    /// Updates the animation state, changing the value based on elapsed time since last Update(), completion flags, etc
    /// </summary>
    /// <returns>Status</returns>
    public AnimStatus Update() => Update(Environment.TickCount);

    /// <summary>
    /// Updates the animation state, with respect to the animation timetamps
    /// </summary>
    /// <param name="curTic">Current time</param>
    public AnimStatus Update(int curTic)
    {
        // When not running, the current status is returned once and the just-changed flag is
        // cleared for later calls.
        if ((_status & AnimStatus.Running) == 0)
        {
            var status = _status;
            _status &= ~AnimStatus.JustChanged; // reset the Changed flag
            return status;
        }

        // Times earlier than the start are treated as the start.
        if (curTic < _startTic)
            curTic = _startTic;

        if (_delay > 0) // Are we out of our delay cycle?  If so, start animation
        {
            // Once the delay is over, timing restarts from now and the full duration is kept. The
            // delay is set to 0, so later moves have no delay.
            if (curTic >= (_startTic + _delay))
            {
                _delay = 0;
                _startTic = Environment.TickCount;
                _endTic = _startTic + _totalTics;
            }
            // No movement happens during the delay or on the tick that ends it.
            return _status;
        }

        var okayToLoop = false;
        // Only a positive loop count can stop a spring from starting.
        if (_numLoops > 0 && _curLoop <= _numLoops)
            okayToLoop = true;

        if (curTic >= _endTic)  // animation complete!
        {
            if (!okayToLoop && HasFlag(AnimFlag.Spring) && !_springing)
            {
                // Start velocity is the average speed of the move, in units per second.
                _velocity.X = (_goal.X - _start.X) / (_totalTics / 1000f);
                _velocity.Y = (_goal.Y - _start.Y) / (_totalTics / 1000f);
                _startTic = Environment.TickCount;
                // Pushes the end a million ticks ahead so the spring branch runs until the
                // acceleration check ends it.
                _endTic = curTic + 1000000;
                _springing = true;
            }
            else if (HasFlag(AnimFlag.Loop))
            {
                if (_numLoops > 0 && _curLoop >= _numLoops)
                {
                    SetPosition(_goal.X, _goal.Y);
                    _status &= ~AnimStatus.Running;   // done with animation
                    EndAnimating(AnimResult.Done);
                }
                else
                {
                    // A loop jumps back to the start, so each pass replays the same path.
                    _cur = _start;
                    _startTic = Environment.TickCount;
                    _endTic = _startTic + _totalTics;
                    ++_curLoop;
                    _springing = false;
                }
            }
            else if (HasFlag(AnimFlag.Bounce))
            {
                if (_numLoops > 0 && _curLoop >= _numLoops)
                {
                    _cur = _goal;
                    _status &= ~AnimStatus.Running;   // done with animation
                    EndAnimating(AnimResult.Done);
                }
                else
                {
                    // A bounce swaps start and goal, so each pass reverses direction.
                    _cur = _goal;
                    _goal = _start;
                    _start = _cur;
                    _startTic = Environment.TickCount;
                    _endTic = _startTic + _totalTics;
                    ++_curLoop;
                    _springing = false;
                }
            }
            else // Not looping - ending
            {
                SetPosition(_goal.X, _goal.Y);
                _status &= ~AnimStatus.Running;   // done with animation
                EndAnimating(AnimResult.Done);
            }
        }
        else if (_springing)
        {
            var maxTimeStep = 0.010f;    // MAX TIME STEP (10 msec) = 0.010 sec
            // Time since the last spring update; the start tick then moves to now.
            var timeStep = (curTic - _startTic) / 1000f;
            _startTic = curTic;

            // need to adjust the time step according to the global maximum
            var elapsedTime = timeStep;
            // Each integration step is capped at 10 ms to keep the explicit integration stable.
            // For example 35 ms runs 10+10+10+10, with the last step overshooting the remaining 5
            // ms.
            if (maxTimeStep < timeStep)
                elapsedTime = maxTimeStep;

            var fTimeRemainder = timeStep;
            while (fTimeRemainder > 0)
            {
                // determine the acceleration using Hooke's law: a = -(kx - bv) / m
                var aX = -(_springConst * (_cur.X - _goal.X)) - _springDamping * _velocity.X;
                var aY = -(_springConst * (_cur.Y - _goal.Y)) - _springDamping * _velocity.Y;

                // integrate our equations of motion to find the new velocity and position
                _velocity.X += aX * elapsedTime;
                _velocity.Y += aY * elapsedTime;
                _cur.X += _velocity.X * elapsedTime;
                _cur.Y += _velocity.Y * elapsedTime;
                SetPosition(_cur.X, _cur.Y);

                // If our acceleration is small enough, we'll assume that the object has
                // returned to its final state and is no longer 'springing.'
                if (aX > -_springEpsilon && aX < _springEpsilon
                    && aY > -_springEpsilon && aY < _springEpsilon)
                {
                    // Ends the spring on the next update through the completion branch.
                    _endTic = curTic;
                }

                // decrement the remaining time so that we can check for errors
                fTimeRemainder -= elapsedTime;
            }
        }
        else // continue animating
        {
            // Normalized progress, clamped to 0 to 1. For example 300 ms into a 1200 ms run gives
            // 0.25.
            var deltaT = (curTic - _startTic) / (float)_totalTics;

            if (deltaT > 1f)
                deltaT = 1f;
            if (deltaT < 0f)
                deltaT = 0f;

            var pi = (float)Math.PI;      // NOTE!  ALL CALCUALTIONS IN RADIANS
            var halfPi = pi / 2.0f;

            if (HasFlag(AnimFlag.EaseIn) && HasFlag(AnimFlag.EaseOut))
                deltaT = (1.0f + (float)Math.Sin(-halfPi + (deltaT * pi))) * 0.5f;
            else if (HasFlag(AnimFlag.EaseIn))
                deltaT = 1.0f + (float)Math.Sin(-halfPi + (deltaT * halfPi));
            else if (HasFlag(AnimFlag.EaseOut))
                deltaT = (float)Math.Sin(deltaT * halfPi);

            if (deltaT > 1.0f)
                deltaT = 1.0f;

            SetPosition(_start.X + ((_goal.X - _start.X) * deltaT), _start.Y + ((_goal.Y - _start.Y) * deltaT));
        }
        // Set on every running update, including completion and delay expiry.
        _status |= AnimStatus.VectorChanged;

        return _status;
    }   // Update()

    protected void AddStatus(AnimStatus status) => _status |= status;
    protected void RemoveStatus(AnimStatus status) => _status &= ~status;

    /// <summary>
    /// User manipulation
    /// </summary>
    protected virtual bool SetPosition(float x, float y)
    {
        _cur.X = x;
        _cur.Y = y;
        return true;
    }

    /// <summary>
    /// Called once when an animation finishes; subclasses override it to react.
    /// </summary>
    protected virtual void EndAnimating(AnimResult result) { }

    #endregion
}
