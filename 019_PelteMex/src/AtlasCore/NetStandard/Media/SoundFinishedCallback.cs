/*
 * Parameterless void delegate passed to ISoundManager speech and sound calls.
 */
namespace PelteMex.AtlasCore.NetStandard.Media;

public delegate void SoundFinishedCallback();
