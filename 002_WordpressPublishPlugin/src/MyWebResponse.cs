using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace WordpressPublishPlugin
{
    /// <summary>
    /// 与MyWebRequest配合的自定义应答类，直接通过Socket收发HTTP
    /// </summary>
    public class MyWebResponse
    {
        public Socket socket;
        public bool KeepAlive;
        public string Header;

        //连接到请求的主机和端口
        public void Connect(MyWebRequest request)
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(request.RequestUri.Host, request.RequestUri.Port);
        }

        public void SetTimeout(int timeout)
        {
            socket.SendTimeout = timeout;
            socket.ReceiveTimeout = timeout;
        }

        // The request line, then Headers (Host, Connection), then the raw Header string, which
        // already holds the other header lines, the blank line and the body.
        public void SendRequest(MyWebRequest request)
        {
            StringBuilder text = new StringBuilder(request.Method + " " + request.RequestUri.PathAndQuery + " HTTP/1.1\r\n");
            foreach (string name in request.Headers.AllKeys)
            {
                text.Append(name + ": " + request.Headers[name] + "\r\n");
            }
            text.Append(request.Header);
            socket.Send(Encoding.UTF8.GetBytes(text.ToString()));
        }

        // Reads up to and including the blank line; the body is left unread on the socket.
        public void ReceiveHeader()
        {
            MemoryStream ms = new MemoryStream();
            byte[] b = new byte[1];
            while (socket.Receive(b) > 0)
            {
                ms.WriteByte(b[0]);
                if (ms.Length >= 4 && Encoding.ASCII.GetString(ms.GetBuffer(), (int)ms.Length - 4, 4) == "\r\n\r\n")
                    break;
            }
            Header = Encoding.UTF8.GetString(ms.ToArray());
            Match m = Regex.Match(Header, "^Connection:\\s*(\\S+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            KeepAlive = m.Success ? m.Groups[1].Value.ToLower() == "keep-alive" : Header.StartsWith("HTTP/1.1");
        }

        public void Close()
        {
            socket.Close();
        }
    }
}
