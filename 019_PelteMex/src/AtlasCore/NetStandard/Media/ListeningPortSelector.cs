using System;
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;

namespace PelteMex.AtlasCore.NetStandard.Media;

/// <summary>
/// Selects a TCP listening port for an in-process loopback HTTP listener.
/// The preferred path asks the OS to assign a free port. If that fails, a
/// deterministic fallback port is used so media playback can still start in
/// constrained hosts or machines with unusual TCP policies.
/// </summary>
internal class ListeningPortSelector
{
	private readonly ILogger _logger;
	/// <summary>
	/// Fallback ports stay in 50000..65535.
	/// </summary>
	private const int MinPort = 50000;
	private const int MaxPort = 65535;
	/// <summary>
	/// Each fallback call advances the port by 301, so repeated failures try different ports.
	/// </summary>
	private const int FallbackIncrement = 301;
	private int _currentFallbackPort;

	public ListeningPortSelector(ILogger logger)
	{
		this._logger = logger;
		this._currentFallbackPort = ListeningPortSelector.MinPort;
	}

	internal int GetAvailablePort()
	{
		try
		{
			// Port 0 asks the OS for a free loopback port; the listener is stopped right after, so
			// the port may be taken again before use.
			TcpListener listener = new(IPAddress.Loopback, 0);
			try
			{
				listener.Start();
				return ((IPEndPoint)listener.LocalEndpoint).Port;
			}
			finally
			{
				listener.Stop();
			}
		}
		catch (Exception ex)
		{
			// Any failure to bind falls back to the next deterministic port.
			int fallbackPort = this.NextFallbackPort();
			this._logger.LogWarning(ex, "HttpMediaStreamerDaemon failed to get a free port. Using fallback port {Port}.", fallbackPort);
			return fallbackPort;
		}
	}

	private int NextFallbackPort()
	{
		this._currentFallbackPort += ListeningPortSelector.FallbackIncrement;
		if (this._currentFallbackPort > ListeningPortSelector.MaxPort)
		{
			// Wraps above 65535 back into the range, e.g. 65557 % 15535 = 3317, plus 50000 gives
			// 53317.
			this._currentFallbackPort = (this._currentFallbackPort % (ListeningPortSelector.MaxPort - ListeningPortSelector.MinPort)) + ListeningPortSelector.MinPort;
		}

		return this._currentFallbackPort;
	}
}
