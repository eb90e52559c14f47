/*
 * Event signature that gives handlers the player and the media file id.
 */
using PelteMex.AtlasCore.NetStandard.Media;

namespace PelteMex.AtlasCore.NetStandard.Media;

public delegate void MediaPlayerEventHandler(IVideoPlayerCommander player, string mediaFileId);
