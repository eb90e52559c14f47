/*
 * Animates an object's position, rotation and scale through three VectorAnimation instances.
 * Update advances all three with the same tick and ORs their statuses together. When the combined
 * status drops from non-None to None, AnimationDone fires with Done. The To/By methods start a
 * move on one animation and OR its status into _status. The property setters are zero-second moves
 * that jump at once.
 */
using System.Drawing;

namespace PelteMex.Core;

public class Animator
{
    /// <summary>
    /// Rotation uses a 2D animation with the angle stored in both components; only X is read back.
    /// </summary>
    protected VectorAnimation _animPos;
    protected VectorAnimation _animRot;
    protected VectorAnimation _animScale;
    protected AnimStatus _status;
    protected AnimStatus _prevStatus;

    public delegate void EndAnimatingHandler(AnimResult result);
    public event EndAnimatingHandler AnimationDone;

    public virtual PointF Scale
    {
        get => _animScale.Current;
        set => ScaleTo(value, 0, AnimFlag.Normal);
    }

    public virtual float Rotation
    {
        get => _animRot.Current.X;
        set => RotateTo(value, 0, AnimFlag.Normal);
    }

    public virtual Point Position
    {
        // The floating-point current value is rounded to the nearest whole coordinates.
        get => Point.Round(_animPos.Current);
        set => MoveTo(value, 0, AnimFlag.Normal);
    }

    public Animator()
    {
        _animPos = new VectorAnimation();
        _animRot = new VectorAnimation();
        // Scale starts at (1,1) so an untouched object keeps its natural size, while position and
        // rotation start at zero.
        _animScale = new VectorAnimation(new PointF(1.0f, 1.0f));
    }

    public virtual AnimStatus Update(int curTic)
    {
        // Resetting first means any status ORed in by the move methods since the last Update is
        // replaced by what the three animations report now.
        _status = AnimStatus.None;

        _status |= _animScale.Update(curTic);
        _status |= _animRot.Update(curTic);
        _status |= _animPos.Update(curTic);

        // Comparing with the previous Update's result makes the event fire on the first Update
        // after all animations stop, not on every idle tick.
        if (_prevStatus != AnimStatus.None && _status == AnimStatus.None)
            AnimationDone?.Invoke(AnimResult.Done);

        _prevStatus = _status;

        return _status;
    }

    public void MoveBy(PointF delta, float seconds, AnimFlag flags)
    {
        _animPos.MoveBy(delta, seconds, flags);
        _status |= _animPos.Status;
    }

    public void MoveBy(float x, float y, float seconds, AnimFlag flags)
    {
        _animPos.MoveBy(x, y, seconds, flags);
        _status |= _animPos.Status;
    }

    public void MoveTo(PointF loc, float seconds, AnimFlag flags)
    {
        _animPos.MoveTo(loc, seconds, flags);
        _status |= _animPos.Status;

    }

    public void MoveTo(float x, float y, float seconds, AnimFlag flags)
    {
        _animPos.MoveTo(x, y, seconds, flags);
        _status |= _animPos.Status;
    }

    public void RotateBy(float delta, float seconds, AnimFlag flags)
    {
        // The same delta goes to both components, so X and Y stay equal and X alone carries the
        // angle.
        _animRot.MoveBy(delta, delta, seconds, flags);
        _status |= _animRot.Status;
    }

    public void RotateTo(float angle, float seconds, AnimFlag flags)
    {
        _animRot.MoveTo(angle, angle, seconds, flags);
        _status |= _animRot.Status;
    }

    public void ScaleBy(PointF delta, float seconds, AnimFlag flags)
    {
        _animScale.MoveBy(delta, seconds, flags);
        _status |= _animScale.Status;
    }

    public void ScaleBy(float x, float y, float seconds, AnimFlag flags)
    {
        _animScale.MoveBy(x, y, seconds, flags);
        _status |= _animScale.Status;
    }

    public void ScaleTo(PointF scale, float seconds, AnimFlag flags)
    {
        _animScale.MoveTo(scale, seconds, flags);
        _status |= _animScale.Status;
    }

    public void ScaleTo(float x, float y, float seconds, AnimFlag flags)
    {
        _animScale.MoveTo(x, y, seconds, flags);
        _status |= _animScale.Status;
    }
}
