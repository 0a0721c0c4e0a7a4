/*
 * Opens a pseudo-terminal master through libc and exposes its slave path. The serial code under
 * test opens that path as a real terminal device, while the test reads and writes the master with
 * poll-bounded reads.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TeachMidDll.Tests
{
    /// <summary>
    /// A pseudo-terminal pair from libc: the library opens TerminalPath as its serial port, and the
    /// test reads and writes the other end.
    /// </summary>
    sealed class Pty : IDisposable
    {
        /// <summary>
        /// Laid out like C's struct pollfd: descriptor, requested events, returned events.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct PollFd
        {
            public int Fd;
            public short Events;
            public short Revents;
        }

        [DllImport("libc")] static extern int posix_openpt(int flags);
        [DllImport("libc")] static extern int grantpt(int fd);
        [DllImport("libc")] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc")] static extern int poll(ref PollFd fds, uint count, int timeout);
        [DllImport("libc")] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern int close(int fd);

        const int O_RDWR = 2, O_NOCTTY = 0x100;
        readonly int master;

        public string TerminalPath { get; }

        public Pty()
        {
            // O_NOCTTY keeps the new terminal from becoming the process's controlling terminal.
            // Both grantpt and unlockpt must succeed before the slave path can be opened.
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
                throw new InvalidOperationException("no pseudo-terminal");
            TerminalPath = Marshal.PtrToStringAnsi(ptsname(master));
        }

        /// <summary>
        /// Reads count bytes, or what came within five seconds.
        /// </summary>
        public byte[] Read(int count)
        {
            var result = new List<byte>();
            var buffer = new byte[count];
            var fd = new PollFd { Fd = master, Events = 1 };
            // Each poll waits up to five seconds for input, since Events 1 is POLLIN. A timeout or
            // an error ends the loop with whatever has arrived so far.
            while (result.Count < count && poll(ref fd, 1, 5000) > 0)
            {
                // Asking only for the remaining count leaves any later bytes unread for the next
                // call.
                int n = (int)read(master, buffer, (IntPtr)(count - result.Count));
                if (n <= 0)
                    break;
                result.AddRange(new ArraySegment<byte>(buffer, 0, n));
            }
            return result.ToArray();
        }

        public void Write(byte[] bytes)
        {
            write(master, bytes, (IntPtr)bytes.Length);
        }

        public void Dispose()
        {
            close(master);
        }
    }
}
