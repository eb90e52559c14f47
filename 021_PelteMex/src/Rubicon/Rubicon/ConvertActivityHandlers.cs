/*
 * Callback signatures for a conversion: progress reports, and a completion that carries a canceled
 * flag and warning strings.
 */
namespace PelteMex.Rubicon.Rubicon;

public delegate void ConvertActivityCompletionHandler(bool canceled, string[] warnings);

public delegate void ConvertActivityProgressHandler(ConvertActivityProgress progress);
