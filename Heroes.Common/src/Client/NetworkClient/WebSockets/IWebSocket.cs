/*
 * Abstracts a web socket: Open connects to a URI, Send pushes bytes, and results arrive only
 * through the four events.
 */
using System;
using System.Net.NetworkInformation;
using log4net;

namespace Heroes.Client.NetworkClient.WebSockets
{
	public interface IWebSocket
	{
		void Open(Uri url);
		void Close();
		void Dispose();
		void Send(byte[] message);
		event Action OnOpened;
		event Action OnClosed;
		event Action<string> OnError;
		event Action<byte[]> OnMessage;
	}
}
