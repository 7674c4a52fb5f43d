// Stand-in for the public NTP time server (pool.ntp.org) that TimeManager asks: a UDP server on a
// loopback address, port 123, on a background thread. It answers each client request (mode 3, 48
// bytes) with a server reply whose transmit timestamp (bytes 40-47: seconds and 2^-32 fractions
// since 1900-01-01 UTC) is the current time, or the time a test has set.
// Engine.Reset clears a set time; the server keeps running.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace Ntp
{
    public static class NtpServer
    {
        static readonly object gate = new object();
        static readonly DateTime epoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        static Socket socket;
        static string boundAddress;
        static DateTime? setTime;
        static int requests;

        static NtpServer()
        {
            EngineLoop.resetHooks.Add(ClearTime);
        }

        /// <summary>Starts answering on address:port; a repeat call for the same address does nothing.</summary>
        public static void Start(string address = "127.0.0.1", int port = 123)
        {
            lock (gate)
            {
                if (socket != null && boundAddress == address + ":" + port) return;
                StopLocked();
                var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                s.Bind(new IPEndPoint(IPAddress.Parse(address), port));
                socket = s;
                boundAddress = address + ":" + port;
                new Thread(() => Serve(s)) { IsBackground = true, Name = "NtpServer " + boundAddress }.Start();
            }
        }

        public static void Stop()
        {
            lock (gate) StopLocked();
        }

        static void StopLocked()
        {
            socket?.Close();
            socket = null;
            boundAddress = null;
        }

        public static bool IsRunning { get { lock (gate) return socket != null; } }

        /// <summary>Requests answered since the process started.</summary>
        public static int RequestCount => Volatile.Read(ref requests);

        /// <summary>The time the server answers (UTC): the set time, else the clock. Setting it fixes it.</summary>
        public static DateTime Now
        {
            get { lock (gate) return setTime ?? DateTime.UtcNow; }
            set { SetTime(value); }
        }

        /// <summary>Answers this instant from now on (a local or unspecified time is taken as UTC after conversion of local).</summary>
        public static void SetTime(DateTime utc)
        {
            var t = utc.Kind == DateTimeKind.Local ? utc.ToUniversalTime() : DateTime.SpecifyKind(utc, DateTimeKind.Utc);
            lock (gate) setTime = t;
        }

        /// <summary>Back to answering the clock's current time.</summary>
        public static void ClearTime()
        {
            lock (gate) setTime = null;
        }

        static void Serve(Socket s)
        {
            var buffer = new byte[512];
            while (true)
            {
                EndPoint client = new IPEndPoint(IPAddress.Any, 0);
                int n;
                try { n = s.ReceiveFrom(buffer, ref client); }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset) { continue; }
                catch (Exception) { return; } // closed by Stop
                if (n < 48 || (buffer[0] & 0x07) != 3) continue;
                DateTime received = Now;
                var reply = new byte[48];
                reply[0] = (byte)((buffer[0] & 0x38) | 4); // no leap warning, the client's version, mode 4 (server)
                reply[1] = 1;                               // stratum 1: a primary reference
                reply[2] = buffer[2];                       // poll interval, echoed
                reply[3] = 0xEC;                            // precision about 2^-20 s
                reply[12] = (byte)'L'; reply[13] = (byte)'O'; reply[14] = (byte)'C'; reply[15] = (byte)'L';
                Write(reply, 16, received);                 // reference timestamp
                Array.Copy(buffer, 40, reply, 24, 8);       // originate: the client's transmit timestamp
                Write(reply, 32, received);                 // receive timestamp
                Write(reply, 40, Now);                      // transmit timestamp
                try { s.SendTo(reply, client); Interlocked.Increment(ref requests); }
                catch (Exception) { }
            }
        }

        static void Write(byte[] packet, int offset, DateTime utc)
        {
            long ticks = (utc - epoch).Ticks;
            ulong seconds = (ulong)(ticks / TimeSpan.TicksPerSecond);
            ulong fraction = (ulong)(ticks % TimeSpan.TicksPerSecond) * 0x100000000UL / TimeSpan.TicksPerSecond;
            for (int i = 0; i < 4; i++)
            {
                packet[offset + i] = (byte)(seconds >> (24 - 8 * i));
                packet[offset + 4 + i] = (byte)(fraction >> (24 - 8 * i));
            }
        }
    }
}
