/*
 * Canceled and Failed are both 0; Replace is 2 and AddToHandled is 3.
 */
namespace PelteMex.AtlasCore.AppManager.Ops;

public enum ButtonPlacementOpResult {AddTo = 1, Replace, AddToHandled, Canceled = 0, Failed = 0}
