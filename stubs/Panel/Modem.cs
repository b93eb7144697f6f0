// Stand-in for the modem in front of the alarm panel (a device, not rebuilt): AT commands until a
// call, then the panel's A4 frames until "+++". Results come as <CR><LF>text<CR><LF>; CONNECT and RING
// bring one more line (the banner, the caller's number), as the library drains after them.
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace PanelStandIn
{
    class Modem
    {
        private readonly Stream input;
        private readonly Stream output;
        private readonly Panel panel;
        private readonly string number;
        private readonly string busy;
        private readonly bool answeringMachine;
        private DateTime lastHangUp = DateTime.MinValue;
        private volatile bool ringing;

        public Modem(Stream input, Stream output, Panel panel, string number, string busy, bool answeringMachine, bool incomingCall)
        {
            this.input = input;
            this.output = output;
            this.panel = panel;
            this.number = number;
            this.busy = busy;
            this.answeringMachine = answeringMachine;
            if (incomingCall) Ring();
        }

        public void Run()
        {
            string line;
            while ((line = ReadLine()) != null)
            {
                string cmd = line.Trim().ToUpper();
                if (cmd == "") continue;
                Console.WriteLine("AT> " + cmd);
                if (cmd.StartsWith("ATD"))
                {
                    string dialled = cmd.Substring(3).TrimStart('T', 'P');
                    if (dialled == busy) Say("BUSY");
                    else if (dialled != number) Say("NO CARRIER");
                    else if (answeringMachine && DateTime.Now - lastHangUp > TimeSpan.FromSeconds(30)) Say("RINGING");
                    else Call();
                }
                else if (cmd == "ATA" && ringing)
                {
                    ringing = false;
                    Call();
                }
                else if (cmd == "+++") Say("OK");
                else if (cmd == "ATH")
                {
                    lastHangUp = DateTime.Now;
                    Say("OK");
                    // After a call-back request the panel calls back once the line is free.
                    if (panel.CallbackRequested)
                    {
                        panel.CallbackRequested = false;
                        Ring();
                    }
                }
                else Say("OK");
            }
        }

        /// <summary>
        /// CONNECT and the rest of the banner, then the panel until "+++", answered OK.
        /// </summary>
        private void Call()
        {
            Say("CONNECT 9600", "PROTOCOL: NONE");
            Program.Serve(input, output, panel, true);
            Console.WriteLine("AT> +++");
            Say("OK");
        }

        /// <summary>
        /// RING, with the caller's number, every second until ATA.
        /// </summary>
        private void Ring()
        {
            ringing = true;
            new Thread(() =>
            {
                while (ringing)
                {
                    Thread.Sleep(1000);
                    if (ringing) Say("RING", "NMBR = " + number);
                }
            }) { IsBackground = true }.Start();
        }

        private void Say(params string[] lines)
        {
            Program.Write(output, Encoding.ASCII.GetBytes(string.Concat(Array.ConvertAll(lines, l => "\r\n" + l + "\r\n"))));
        }

        private string ReadLine()
        {
            StringBuilder sb = new StringBuilder();
            while (true)
            {
                byte[] b = Program.ReadBytes(input, 1);
                if (b == null) return null;
                if (b[0] == '\n') return sb.ToString();
                if (b[0] != '\r') sb.Append((char)b[0]);
                // The escape comes with no end of line.
                if (sb.ToString() == "+++") return sb.ToString();
            }
        }
    }
}
