/*
 * Internal states of a freeform move: update, complete or cancel.
 */
namespace PelteMex.Rubicon.Drawing.Commands
{
    enum FreeformMoveState
    {
        Update,
        Complete,
        Cancel
    }
}
