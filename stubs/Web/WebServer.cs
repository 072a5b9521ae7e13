// Stand-in for the update server and the licence server: one loopback HTTP proxy that web requests
// reach through the proxy setting (http_proxy, or WebRequest.DefaultWebProxy). It serves the update
// manifest and the installer the manifest names from the update host; every other request, the
// licence server's (its https CONNECT included) among them, is refused.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WebStandIn
{
    public class WebServer
    {
        public const string UpdateHost = "www.updates.example";

        private TcpListener m_listener;

        /// <summary>
        /// Listens on 127.0.0.1 (port 0 takes a free one) and returns the port.
        /// </summary>
        public int Start(int port)
        {
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Start();
            Thread accept = new Thread(AcceptLoop);
            accept.IsBackground = true;
            accept.Start();
            return ((IPEndPoint)m_listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            m_listener.Stop();
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = m_listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(delegate { Serve(client); });
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string[] request = (reader.ReadLine() ?? "").Split(' ');
                while (!String.IsNullOrEmpty(reader.ReadLine()))
                {
                }
                Uri uri;
                string file = null;
                if (request.Length == 3 && request[0] == "GET" && Uri.TryCreate(request[1], UriKind.Absolute, out uri) && uri.Host == UpdateHost)
                {
                    file = Path.Combine(Path.GetDirectoryName(typeof(WebServer).Assembly.Location), Path.GetFileName(uri.AbsolutePath));
                }
                if (file != null && File.Exists(file))
                {
                    Reply(stream, "200 OK", File.ReadAllBytes(file));
                }
                else
                {
                    Reply(stream, "403 Forbidden", Encoding.ASCII.GetBytes("refused: " + String.Join(" ", request) + "\n"));
                }
            }
        }

        private static void Reply(NetworkStream stream, string status, byte[] body)
        {
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: " + body.Length +
                "\r\nContent-Type: application/octet-stream\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        /// <summary>
        /// WebStandIn.exe [port]: serves until the process is ended.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = new WebServer().Start(args.Length > 0 ? int.Parse(args[0]) : 0);
            Console.WriteLine("web stand-in listening on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
