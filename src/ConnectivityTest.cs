using System;
using System.Net.Sockets;

/// <summary>
/// Tells whether the game server can be reached, by a blocking TCP connect to _IP:_port.
/// </summary>
public class ConnectivityTest
{
	public string _IP;
	public int _port;
	/// <summary>
	/// How long the connect may take before the server counts as unreachable.
	/// </summary>
	const int TimeoutMilliseconds = 2000;

	/// <summary>
	/// True when a TCP connection to _IP:_port opens within the time-out; false otherwise. Never throws.
	/// </summary>
	public bool CheckConnectionViaTCPSocket()
	{
		try
		{
			using (TcpClient client = new TcpClient())
			{
				return client.ConnectAsync(_IP, _port).Wait(TimeoutMilliseconds) && client.Connected;
			}
		}
		catch (Exception)
		{
			return false;
		}
	}
}
