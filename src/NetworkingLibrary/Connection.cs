/*
 * Wraps one TcpClient. The constructor starts a background thread that reads the stream, cuts it
 * into length-prefixed packets with Packet.GetPackets and puts them on a concurrent queue, which
 * the game thread empties. Send writes a packet's bytes under a lock on the stream. IsConnected
 * turns false when reading ends or a write fails.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace NetworkingLibrary
{
    /// <summary>
    /// A TCP connection that sends packets and queues the packets it receives, to be handled on the thread that updates the game.
    /// </summary>
    public class Connection
    {
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;

        public ConcurrentQueue<Packet> Received { get; } = new ConcurrentQueue<Packet>();
        public bool IsConnected { get; private set; } = true;

        public Connection(string host, int port) : this(new TcpClient(host, port)) { }

        public Connection(TcpClient client)
        {
            _client = client;
            _client.NoDelay = true;
            _stream = client.GetStream();
            // A background thread does not keep the process alive after the game or server stops.
            new Thread(Read) { IsBackground = true }.Start();
        }

        public void Send(Packet packet)
        {
            try
            {
                // The lock keeps two concurrent sends from mixing their bytes on the stream.
                lock (_stream) _stream.Write(packet.Bytes);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                IsConnected = false;
            }
        }

        private void Read()
        {
            byte[] buffer = new byte[8192];
            // Holds the bytes of a packet that is cut off at the end of one read, until the next
            // read completes it.
            byte[] leftover = new byte[0];
            try
            {
                int count;
                // Read returns 0 once the other side closes, which ends the loop normally.
                while ((count = _stream.Read(buffer, 0, buffer.Length)) > 0)
                    foreach (Packet packet in Packet.GetPackets(buffer[..count], ref leftover))
                        Received.Enqueue(packet);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
            IsConnected = false;
        }

        public void Close()
        {
            _client.Close();
        }
    }
}
