/*
 * Drives the serial singleton over a pseudo-terminal. Each command method must write its exact
 * frame to the other end, and bytes written there must come back unchanged through
 * ReceiveFromComEvent.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace TeachMidDll.Tests
{
    public class DeviceCommandTests
    {
        [Fact]
        public void CommandsGoOutAsFramesAndReaderBytesComeBackAsEvents()
        {
            using var pty = new Pty();
            SerialPortHandler.Instance.init(pty.TerminalPath, 19200);
            Assert.True(SerialPortHandler.Instance.Open());
            var received = new List<byte>();
            var done = new ManualResetEventSlim();
            // The event runs on the port's thread, so the list is locked. A reply with a one-byte
            // body is six bytes long, and reaching six releases the wait.
            ReceiveFromComEventHandler handler = (sender, e) => { lock (received) { received.AddRange(e.RecStrByte); if (received.Count >= 6) done.Set(); } };
            SerialPortHandler.Instance.ReceiveFromComEvent += handler;
            try
            {
                SpCmdHandler.QueryCards(0xff);
                // The check byte is the two's complement of the byte sum: 0x0A+0xFF+0x02+0x1A is
                // 0x125, whose low byte 0x25 gives 0x100-0x25 = 0xDB.
                Assert.Equal(new byte[] { 0x0A, 0xFF, 0x02, 0x1A, 0xDB }, pty.Read(5));

                int before = (int)DateTime.Now.TimeOfDay.TotalSeconds;
                SpCmdHandler.SetDeviceTime(0x01);
                int after = (int)DateTime.Now.TimeOfDay.TotalSeconds;
                byte[] time = pty.Read(9);
                Assert.Equal(new byte[] { 0x0A, 0x01, 0x06, 0x2B, 0x00 }, time[..5]);
                // The seconds of the day go out little-endian in three bytes and must fall between
                // the readings taken around the call.
                Assert.InRange(time[5] | time[6] << 8 | time[7] << 16, before, after);
                Assert.Equal(Frames.Check(time[..8]), time[8]);

                SpCmdHandler.AddSingleInnerCard(0x01, 0x03, new byte[] { 0x11, 0x22, 0x33, 0x44 });
                // The four card bytes go out in reverse order.
                byte[] add = { 0x0A, 0x01, 0x07, 0x3B, 0x03, 0x44, 0x33, 0x22, 0x11, 0x00 };
                add[9] = Frames.Check(add[..9]);
                Assert.Equal(add, pty.Read(10));

                byte[] reply = Frames.Reply(0x01, 0xB2, 0x00);
                pty.Write(reply);
                Assert.True(done.Wait(5000));
                Assert.Equal(reply, received.ToArray());
            }
            finally
            {
                // The port and its event are shared by every test, so both are released even when
                // an assertion fails.
                SerialPortHandler.Instance.ReceiveFromComEvent -= handler;
                SerialPortHandler.Instance.Close();
            }
        }
    }
}
