// Stand-in for the product-install server that SageTools reports to (http://productinstall.example:8080/...).
// It listens on 127.0.0.1 and takes HTTP requests one at a time, also in the proxy form
// "POST http://host/path" that arrives when http_proxy points here; it records each POST body on the
// console and, given FILE, appends it there as a line, then answers 200 with an empty body.
//
//   ProductInstallServer.exe PORT [FILE]      (runs until stopped)
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ProductInstallServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:{0}", args[0]);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    string request = ReadLine(stream), header;
                    int length = 0;
                    while ((header = ReadLine(stream)) != "")
                    {
                        if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                            length = int.Parse(header.Substring(15).Trim());
                        else if (header.Equals("Expect: 100-continue", StringComparison.OrdinalIgnoreCase))
                            Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                    }
                    byte[] body = new byte[length];
                    for (int n = 0, got = 1; n < length && got > 0; n += got)
                        got = stream.Read(body, n, length - n);
                    if (request.StartsWith("POST "))
                    {
                        string text = Encoding.UTF8.GetString(body);
                        Console.WriteLine("{0}\n{1}", request, text);
                        if (args.Length > 1) File.AppendAllText(args[1], text + "\n");
                    }
                    Write(stream, "HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                }
            }
        }

        // One header line without its CR LF; at the end of the stream, what was read.
        static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            for (int c; (c = stream.ReadByte()) >= 0 && c != '\n'; )
                if (c != '\r') line.Append((char)c);
            return line.ToString();
        }

        static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
