/*
 * Adapts the WebSocketSharp client to IWebSocket. Init registers a factory that makes new
 * instances. Open creates the socket for the URI, forwards its open, close, message and error
 * events to this class's events, routes the library log into log4net, and starts connecting on a
 * thread-pool task. Close, Send and Dispose act on the socket that Open created, so Open must come
 * first.
 */
using System;
using Heroes.Client.NetworkClient.WebSockets;
using log4net;
using WebSocketSharp;


namespace Heroes.Library {
    public class WebSocketSharpImpl : IWebSocket
    {
		private static readonly ILog log = LogManager.GetLogger(typeof(WebSocketSharpImpl));
        public static void Init()
		{
			// Each factory call makes a new adapter with no socket yet.
			WebSocketFactory.Init(() => new WebSocketSharpImpl());
		}

		private WebSocket _socket;

		public void Open(Uri ur)
		{
			_socket = new WebSocket(ur.ToString());
			// The events are raised without null checks, so a handler must be attached to each one
			// before the socket fires.
			_socket.OnOpen += (sender, e) => OnOpened();
			_socket.OnClose += (sender, e) => OnClosed();
			// Passes the raw message bytes, whether the frame was text or binary.
			_socket.OnMessage += (sender, e) => OnMessage(e.RawData);
			_socket.OnError += (sender, e) => OnError(e.Message);
			_socket.Log.Output = (logData, path) =>
			{
				switch (logData.Level)
				{
					case LogLevel.Fatal:
						log.Fatal(logData.ToString());
						break;
					case LogLevel.Error:
						log.Error(logData.ToString());
						break;
					case LogLevel.Warn:
						log.Warn(logData.ToString());
						break;
					case LogLevel.Info:
						log.Info(logData.ToString());
						break;
					case LogLevel.Debug:
						log.Debug(logData.ToString());
						break;
					// log4net has no trace level, so trace output is logged as debug.
					case LogLevel.Trace:
						log.Debug(logData.ToString());
						break;
				}
			};
			// Only error and fatal entries reach the output.
			_socket.Log.Level = LogLevel.Error;
			// Returns at once; OnOpened or OnError reports the outcome.
			// (The package's ConnectAsync needs delegate BeginInvoke, which .NET does not have.)
			var socket = _socket;
			// Connect runs on the captured local, so a later Open that replaces _socket cannot
			// change which socket this task connects.
			System.Threading.Tasks.Task.Run(() => socket.Connect());

		}

	    public void Close()
	    {
			_socket.Close();
	    }

	    public void Dispose()
	    {
			((IDisposable)_socket).Dispose();
		}

		public void Send(byte[] message)
		{
			_socket.Send(message);
		}

		public event Action OnOpened;
		public event Action OnClosed;

		public event Action<string> OnError;

		public event Action<byte[]> OnMessage;

    }
}
