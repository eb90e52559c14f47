/*
 * Carries a single online flag as an immutable record with value equality.
 */
namespace PelteMex.Rubicon.OnlineStatus;

public record OnlineStatusDto(bool IsOnline);
