/*
 * Lists button types, numbered 0 (Action) to 6 (Dummy) in declaration order.
 */
namespace PelteMex.TitanConverter;

public enum TitanButtonType
{
    Action,
    Preview,
    Message,
    Prediction,
    Filename,
    Symbolate,
    Dummy
}
