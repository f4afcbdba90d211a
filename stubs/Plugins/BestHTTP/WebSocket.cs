// Stands in for BestHTTP.WebSocket.WebSocket: hands on to System.Net.WebSockets.ClientWebSocket; events are raised on the engine's frames.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP.WebSocket
{
	public class WebSocket
	{
		public Action<WebSocket> OnOpen;
		public Action<WebSocket, string> OnMessage;
		public Action<WebSocket, ushort, string> OnClosed;
		public Action<WebSocket, Exception> OnError;
		public Action<WebSocket, string> OnErrorDesc;

		readonly Uri mUri;
		ClientWebSocket mSocket;
		Task mSending = Task.CompletedTask;

		public WebSocket(Uri uri) { mUri = uri; }

		public bool IsOpen { get { return mSocket != null && mSocket.State == WebSocketState.Open; } }

		public void Open()
		{
			PluginLoop.Ensure();
			ClientWebSocket socket = mSocket = new ClientWebSocket();
			Task.Run(() => Run(socket));
		}

		public void Send(string message)
		{
			ClientWebSocket socket = mSocket;
			byte[] bytes = Encoding.UTF8.GetBytes(message);
			lock (this) mSending = mSending.ContinueWith(_ => socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None)).Unwrap();
		}

		public void Close()
		{
			ClientWebSocket socket = mSocket;
			if (socket == null || socket.State != WebSocketState.Open) return;
			lock (this) mSending = mSending.ContinueWith(_ => socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None)).Unwrap();
		}

		async Task Run(ClientWebSocket socket)
		{
			try
			{
				await socket.ConnectAsync(mUri, CancellationToken.None);
				PluginLoop.Post(() => { if (OnOpen != null) OnOpen(this); });
				byte[] buffer = new byte[8192];
				MemoryStream message = new MemoryStream();
				while (true)
				{
					WebSocketReceiveResult r = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
					if (r.MessageType == WebSocketMessageType.Close)
					{
						if (socket.State == WebSocketState.CloseReceived)
							await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
						ushort code = (ushort)(r.CloseStatus ?? WebSocketCloseStatus.NormalClosure);
						string reason = r.CloseStatusDescription ?? string.Empty;
						PluginLoop.Post(() => { if (OnClosed != null) OnClosed(this, code, reason); });
						return;
					}
					message.Write(buffer, 0, r.Count);
					if (!r.EndOfMessage) continue;
					string text = Encoding.UTF8.GetString(message.ToArray());
					message.SetLength(0);
					// Binary messages are read and then dropped in this stub, whereas BestHTTP
					// hands them to an OnBinary event, which this class lacks.
					if (r.MessageType == WebSocketMessageType.Text)
						PluginLoop.Post(() => { if (OnMessage != null) OnMessage(this, text); });
				}
			}
			catch (Exception e)
			{
				PluginLoop.Post(() =>
				{
					if (OnError != null) OnError(this, e);
					if (OnErrorDesc != null) OnErrorDesc(this, e.Message);
				});
			}
		}
	}
}
