/*
 * Phases of an atom move, numbered 0 to 2 in order.
 */
namespace PelteMex.Rubicon.Drawing.Commands
{
    public enum AtomMoveState
    {
        Start = 0,
        DoMove = 1,
        EndMove = 2
    }
}
