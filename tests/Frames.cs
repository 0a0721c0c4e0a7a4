using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

// The library keeps static state (receive buffer, Teach's list, the serial port, the client table).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TeachMidDll.Tests
{
    /// <summary>
    /// Builds reader frames as on the wire, with the checksum worked out here (two's complement of
    /// the byte sum) rather than by Common.ComCrc.
    /// </summary>
    static class Frames
    {
        public static byte[] Reply(byte addr, byte cmd, params byte[] body)
        {
            var frame = new List<byte> { 0x0B, addr, (byte)(body.Length + 2), cmd };
            frame.AddRange(body);
            frame.Add(Check(frame));
            return frame.ToArray();
        }

        public static byte Check(IEnumerable<byte> bytes)
        {
            return (byte)(-bytes.Sum(b => b) & 0xFF);
        }

        /// <summary>
        /// 0xA1 reply (status 0, count, 16-byte records) from reader address 1.
        /// </summary>
        public static byte[] Cards(params byte[][] records)
        {
            return Reply(0x01, 0xA1, new byte[] { 0x00, (byte)records.Length }.Concat(records.SelectMany(r => r)).ToArray());
        }

        /// <summary>
        /// One card record: tid(4) battery(1) times(3) cmd(1) index(2) type(1) answer(3) rssi(1),
        /// multi-byte fields little-endian.
        /// </summary>
        public static byte[] Record(uint tid, byte cmd, ushort index, byte type, uint answer)
        {
            return BitConverter.GetBytes(tid)
                .Concat(new byte[] { 0x64, 0x01, 0x00, 0x00, cmd })
                .Concat(BitConverter.GetBytes(index))
                .Concat(new[] { type })
                .Concat(BitConverter.GetBytes(answer).Take(3))
                .Concat(new byte[] { 0xC8 }).ToArray();
        }

        /// <summary>
        /// CRC-16/MODBUS worked out bit by bit, input bit first, as a second computation beside
        /// Crc16.
        /// </summary>
        public static string Crc16Modbus(string text)
        {
            int crc = 0xFFFF;
            foreach (byte b in System.Text.Encoding.ASCII.GetBytes(text))
            {
                for (int bit = 0; bit < 8; bit++)
                {
                    bool feedback = ((crc ^ (b >> bit)) & 1) == 1;
                    crc >>= 1;
                    if (feedback)
                        crc ^= 0xA001;
                }
            }
            return crc.ToString("X4");
        }

        public static ReceiveFromComEventArgs Event(byte[] bytes)
        {
            return new ReceiveFromComEventArgs { RecStrByte = bytes };
        }
    }
}
