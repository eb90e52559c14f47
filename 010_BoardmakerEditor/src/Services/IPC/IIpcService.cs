/*
 * Declares ClientDisconnectedHandler, a parameterless delegate type that returns nothing.
 */
namespace Boardmaker.Editor.Services.IPC;

public delegate void ClientDisconnectedHandler();
