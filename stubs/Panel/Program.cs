// Stand-in for the alarm panel and its modem (devices, not rebuilt): serves the panel on a pty (the
// far end of the socat pair that stubs/panel.sh makes) or on a TCP port of 127.0.0.1, and with
// --modem puts a Hayes-style modem in front of it. Each frame and AT line it gets is printed.
//   --map FILE          the panel's memory map (required)
//   --port PATH | --tcp PORT
//   --offline N         networked panel N gives tickets but never answers, and refuses writes and
//                       call-backs (repeatable)
//   --modem --number N  the modem calls the panel on N; --busy N answers BUSY for N
//   --answering-machine the panel answers only a call made within 30 s of hanging up
//   --incoming-call     the panel calls at start: RING until ATA
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CoreLib.Connections;

namespace PanelStandIn
{
    class Program
    {
        private static Dictionary<string, List<string>> options = new Dictionary<string, List<string>>();

        static void Main(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (!options.ContainsKey(args[i])) options.Add(args[i], new List<string>());
                if (i + 1 < args.Length && !args[i + 1].StartsWith("--")) options[args[i]].Add(args[++i]);
            }
            Panel panel = new Panel(Option("--map"), Values("--offline").Select(int.Parse));
            if (options.ContainsKey("--tcp"))
            {
                TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(Option("--tcp")));
                listener.Start();
                Console.WriteLine("panel on tcp " + Option("--tcp"));
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                        Serve(client.GetStream(), client.GetStream(), panel, false);
                }
            }
            // Two streams on the pty: a stream's read-ahead would be dropped by its own writes.
            using (FileStream input = new FileStream(Option("--port"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (FileStream output = new FileStream(Option("--port"), FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
            {
                Console.WriteLine("panel on " + Option("--port"));
                if (options.ContainsKey("--modem"))
                    new Modem(input, output, panel, Option("--number"), Option("--busy"), options.ContainsKey("--answering-machine"), options.ContainsKey("--incoming-call")).Run();
                else
                    Serve(input, output, panel, false);
            }
        }

        private static string Option(string name)
        {
            return Values(name).FirstOrDefault();
        }

        private static IEnumerable<string> Values(string name)
        {
            return options.ContainsKey(name) ? options[name] : new List<string>();
        }

        /// <summary>
        /// Answers frames until the stream ends, or, in a modem call, until the "+++" escape.
        /// </summary>
        public static void Serve(Stream input, Stream output, Panel panel, bool modem)
        {
            while (true)
            {
                byte[] head = ReadBytes(input, 3);
                if (head == null) return;
                if (modem && head.All(b => b == '+')) return;
                byte[] rest = ReadBytes(input, 2);
                byte[] tail = rest == null ? null : ReadBytes(input, Math.Max(rest[0] - 1 + 2, 0));
                if (tail == null) return;
                byte[] frame = head.Concat(rest).Concat(tail).ToArray();
                Console.WriteLine("<< " + BitConverter.ToString(frame));
                PacchettoA4 reply = panel.Answer(frame);
                if (reply == null) continue;
                Console.WriteLine(">> " + reply.toDataByteString());
                Write(output, reply.ToByteArray());
            }
        }

        /// <summary>
        /// Exactly count bytes, or null when the stream ends or the link goes.
        /// </summary>
        public static byte[] ReadBytes(Stream link, int count)
        {
            byte[] data = new byte[count];
            try
            {
                for (int got = 0; got < count; )
                {
                    int n = link.Read(data, got, count - got);
                    if (n <= 0) return null;
                    got += n;
                }
            }
            catch (IOException)
            {
                return null;
            }
            return data;
        }

        public static void Write(Stream link, byte[] data)
        {
            lock (link)
            {
                link.Write(data, 0, data.Length);
                link.Flush();
            }
        }
    }
}
