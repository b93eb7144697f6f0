// Stand-in for the alarm panel (a device, not rebuilt): one memory image per panel number, answered in
// A4 frames (PacchettoA4) so that the connection jobs run here. Panel 0 is on the link; 1..63 are
// networked behind it and answer reads through tickets and the async slots of panel 0.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CoreLib.Connections;
using CoreLib.IniMap;

namespace PanelStandIn
{
    class Panel
    {
        const int MemorySize = 0x42000;
        const int SlotLen = 40;

        private readonly Dictionary<int, byte[]> memory = new Dictionary<int, byte[]>();
        private readonly List<MapSection> crcSections;
        private readonly Dictionary<string, long> crcItemAddress;
        private readonly BelmevioMap map;
        private readonly HashSet<int> offline;
        private readonly List<Timer> ackTimers = new List<Timer>();
        private int lastTicket = 0;

        public bool CallbackRequested { get; set; }

        /// <summary>
        /// The map tells where the CRC blocks, CRCMAP, COMMAND, MODBUS and SYSTEM_INFO items lie.
        /// Panels listed in offline give a ticket for a read and never fill its slot, and refuse writes
        /// and call-back requests.
        /// </summary>
        public Panel(string mapFile, IEnumerable<int> offline)
        {
            map = new BelmevioMap(mapFile);
            this.offline = new HashSet<int>(offline);
            crcSections = map.GetRealSections().Where(s => s.CrcBlock != null).ToList();
            crcItemAddress = map.GetSectionByName("CRCMAP").Items.ToDictionary(i => i.LogicId, i => i.Bitmap.Address);
        }

        /// <summary>
        /// A new panel's memory is blank but for its identity: Identify0000 holds the firmware
        /// version 0x0102 and Identify0002 the serial number 1000 + the panel number.
        /// </summary>
        private byte[] Memory(int panel)
        {
            byte[] mem;
            if (!memory.TryGetValue(panel, out mem))
            {
                mem = new byte[MemorySize];
                memory.Add(panel, mem);
                Store(mem, ItemAddress("SYSTEM_INFO", "Identify0000"), BitConverter.GetBytes((ushort)0x0102));
                Store(mem, ItemAddress("SYSTEM_INFO", "Identify0002"), BitConverter.GetBytes(1000 + panel));
                UpdateCrc(mem);
            }
            return mem;
        }

        private long ItemAddress(string section, string logicId)
        {
            return map.GetSectionByName(section).GetItemsByItemsParamID(logicId).First().Bitmap.Address;
        }

        private static void Store(byte[] mem, long address, byte[] data)
        {
            Array.Copy(data, 0, mem, address, data.Length);
        }

        private static byte[] Slice(byte[] mem, long address, long count)
        {
            byte[] data = new byte[count];
            Array.Copy(mem, address, data, 0, count);
            return data;
        }

        /// <summary>
        /// Each CRCMAP item holds the CRC of its block's sections' bytes, low byte first as a U16
        /// item reads it.
        /// </summary>
        private void UpdateCrc(byte[] mem)
        {
            foreach (var block in crcSections.GroupBy(s => s.CrcBlock))
            {
                byte[] bytes = block.SelectMany(s => Slice(mem, s.Address, s.Len)).ToArray();
                if (crcItemAddress.ContainsKey(block.Key))
                    Store(mem, crcItemAddress[block.Key], BitConverter.GetBytes(PacchettoA4.GetA4CRC(bytes, 0, bytes.Length)));
            }
        }

        /// <summary>
        /// The reply to one received frame, or null when none is due (CmdBYE).
        /// </summary>
        public PacchettoA4 Answer(byte[] frame)
        {
            lock (memory)
            {
                ReciveStatus st;
                PacchettoA4 p = PacchettoA4.FromByteArray(0, frame, out st);
                byte pc = frame.Length > 2 ? frame[2] : PacchettoBelmeVio.DST_PC;
                if (st != ReciveStatus.OK) return PacchettoA4.NACK(pc);
                int panel = p.Dst <= 63 ? p.Dst : 0;
                PacchettoBelmeVio request = new PacchettoBelmeVio(p);
                switch (p.Cmd)
                {
                    case PacchettoA4.CmdCode.READ_BELMEVIO:
                        return Read(panel, request.StartAddress, request.Data[0]);
                    case PacchettoA4.CmdCode.WRITE_BELMEVIO:
                        if (offline.Contains(panel)) return PacchettoA4.NACK(pc);
                        Write(panel, request.StartAddress, request.Data);
                        return PacchettoA4.ACK(pc);
                    case PacchettoA4.CmdCode.ASK:
                        return new PacchettoA4(pc, PacchettoA4.CmdCode.DataInfo, (byte)panel);
                    case PacchettoA4.CmdCode.Req_CBACK:
                        if (offline.Contains(panel)) return PacchettoA4.NACK(pc);
                        CallbackRequested = true;
                        return PacchettoA4.ACK(pc);
                    case PacchettoA4.CmdCode.CmdBYE:
                        return null;
                    default:
                        return PacchettoA4.NACK(pc);
                }
            }
        }

        private PacchettoA4 Read(int panel, int address, int count)
        {
            byte[] data = Slice(Memory(panel), address, count);
            if (panel == 0)
            {
                PacchettoBelmeVio reply = new PacchettoBelmeVio(0, address, data);
                reply.SwapSrcDst();
                return reply;
            }
            // A networked panel's reply waits in the next free slot of panel 0, flagged in ReadMask.
            byte[] link = Memory(0);
            int slot = Enumerable.Range(0, 32).FirstOrDefault(i => (link[BelmeVioConnection.ReadMask + i / 8] & (1 << (i % 8))) == 0 && link[BelmeVioConnection.AsyncReadAddr + i * SlotLen] == 0);
            lastTicket = lastTicket % 127 + 1;
            if (!offline.Contains(panel))
            {
                byte[] header = { (byte)(lastTicket << 1 | 1), 0, (byte)panel, (byte)(address >> 16), (byte)(address >> 8), (byte)address, (byte)data.Length };
                Store(link, BelmeVioConnection.AsyncReadAddr + slot * SlotLen, header.Concat(data).ToArray());
                link[BelmeVioConnection.ReadMask + slot / 8] |= (byte)(1 << (slot % 8));
            }
            return new PacchettoA4(PacchettoBelmeVio.DST_PC, PacchettoA4.CmdCode.ACK, (byte)lastTicket);
        }

        private void Write(int panel, int address, byte[] data)
        {
            byte[] mem = Memory(panel);
            Store(mem, address, data);
            if (panel == 0 && address == BelmeVioConnection.WriteMask)
            {
                // Each bit set in the WriteMask frees its slot.
                for (int i = 0; i < 32; i++)
                {
                    if ((data[i / 8] & (1 << (i % 8))) != 0)
                    {
                        Array.Clear(mem, BelmeVioConnection.AsyncReadAddr + i * SlotLen, SlotLen);
                        mem[BelmeVioConnection.ReadMask + i / 8] &= (byte)~(1 << (i % 8));
                    }
                }
            }
            long cmdAddress = ItemAddress("COMMAND", "cmd0000");
            if (address <= cmdAddress && cmdAddress < address + data.Length)
                RunCommand(mem, mem[cmdAddress]);
            UpdateCrc(mem);
        }

        /// <summary>
        /// A command sets its MODBUS acknowledge bit while it runs, about 3 s.
        /// </summary>
        private void RunCommand(byte[] mem, int code)
        {
            MapItem ack = map.GetSectionByName("MODBUS").GetItemsByItemsParamID("modbus" + code.ToString().PadLeft(4, '0')).FirstOrDefault();
            if (ack == null) return;
            long address = ack.Bitmap.Address + ack.Id / 8;
            byte mask = (byte)(1 << (ack.Id % 8));
            mem[address] |= mask;
            ackTimers.Add(new Timer(_ => { lock (memory) mem[address] &= (byte)~mask; }, null, 3000, Timeout.Infinite));
        }
    }
}
