/*
 * Enumerates edge, center and grid alignment choices as one flat list.
 */
namespace PelteMex.AppManager;

public enum AlignmentType {Left, Right, HCenter, Top, Bottom, VCenter, Center, Grid, GridSize, GridSizeAndPos}
