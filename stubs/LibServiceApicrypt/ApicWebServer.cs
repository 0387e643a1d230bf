// Stand-in for the service library that src/Program.cs references: the real one can't be had here.
// A WebSocket server on ip:port (inside TLS, with a self-signed certificate made in memory, when secure);
// each message a client sends comes back unchanged.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace LibServiceApicrypt
{
    public class ApicWebServer
    {
        private readonly string _ip;
        private readonly int _port;
        private readonly bool _secure;
        private TcpListener _listener;
        private X509Certificate2 _certificate;

        public ApicWebServer(string ip, int port, bool secure)
        {
            _ip = ip;
            _port = port;
            _secure = secure;
        }

        private string name
        {
            get { return (_secure ? "wss://" : "ws://") + _ip + ":" + _port; }
        }

        public void start()
        {
            IPAddress address = IPAddress.Parse(_ip);
            if (_secure)
            {
                ECDsa key = ECDsa.Create();
                CertificateRequest request = new CertificateRequest("CN=" + _ip, key, HashAlgorithmName.SHA256);
                SubjectAlternativeNameBuilder alternativeName = new SubjectAlternativeNameBuilder();
                alternativeName.AddIpAddress(address);
                request.CertificateExtensions.Add(alternativeName.Build());
                _certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            }
            _listener = new TcpListener(address, _port);
            _listener.Start();
            _ = accept(_listener);
            globalVar.log("web server " + name + " started");
        }

        public void stop()
        {
            _listener.Stop();
            globalVar.log("web server " + name + " stopped");
        }

        private async Task accept(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    globalVar.log("web server " + name + " client connected");
                    _ = serve(client);
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
            }
        }

        private async Task serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    if (_secure)
                    {
                        SslStream ssl = new SslStream(stream);
                        await ssl.AuthenticateAsServerAsync(_certificate);
                        stream = ssl;
                    }
                    Match key = Regex.Match(await readRequest(stream), @"Sec-WebSocket-Key:\s*(\S+)", RegexOptions.IgnoreCase);
                    if (!key.Success)
                        return;
                    string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key.Groups[1].Value + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                    await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n"));
                    using (WebSocket socket = WebSocket.CreateFromStream(stream, true, null, TimeSpan.FromSeconds(30)))
                    {
                        byte[] buffer = new byte[4096];
                        while (true)
                        {
                            WebSocketReceiveResult received = await socket.ReceiveAsync(buffer, CancellationToken.None);
                            if (received.MessageType == WebSocketMessageType.Close)
                            {
                                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                                return;
                            }
                            await socket.SendAsync(new ArraySegment<byte>(buffer, 0, received.Count), received.MessageType, received.EndOfMessage, CancellationToken.None);
                        }
                    }
                }
                catch (Exception e) when (e is IOException || e is WebSocketException || e is AuthenticationException)
                {
                }
            }
        }

        // reads the HTTP upgrade request up to its empty line, and not a byte further
        private static async Task<string> readRequest(Stream stream)
        {
            StringBuilder request = new StringBuilder();
            byte[] one = new byte[1];
            while (!request.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal) && await stream.ReadAsync(one) == 1)
                request.Append((char)one[0]);
            return request.ToString();
        }
    }
}
