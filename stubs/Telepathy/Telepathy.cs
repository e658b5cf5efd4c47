// Stand-in for the Telepathy plug-in: message-based TCP. Each message goes as a 4-byte big-endian
// length and its bytes; a receive thread per connection queues messages for GetNextMessage.
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace Telepathy
{
    public enum EventType { Connected, Data, Disconnected }

    public struct Message
    {
        public int connectionId;
        public EventType eventType;
        public byte[] data;

        public Message(int connectionId, EventType eventType, byte[] data)
        {
            this.connectionId = connectionId;
            this.eventType = eventType;
            this.data = data;
        }
    }

    public abstract class Common
    {
        // Larger messages are refused by Send; a larger incoming frame drops the connection.
        public int MaxMessageSize => 16 * 1024;

        protected ConcurrentQueue<Message> queue = new ConcurrentQueue<Message>();

        public bool GetNextMessage(out Message message) => queue.TryDequeue(out message);

        protected bool SendFrame(TcpClient tcp, byte[] data)
        {
            if (tcp == null || data == null || data.Length > MaxMessageSize) return false;
            var frame = new byte[4 + data.Length];
            BinaryPrimitives.WriteInt32BigEndian(frame, data.Length);
            Buffer.BlockCopy(data, 0, frame, 4, data.Length);
            try
            {
                lock (tcp) tcp.GetStream().Write(frame, 0, frame.Length);
                return true;
            }
            catch (Exception)
            {
                tcp.Close(); // its receive thread then ends and reports the disconnect
                return false;
            }
        }

        // Queues each incoming message until the connection ends or sends a bad frame.
        protected void ReceiveLoop(TcpClient tcp, int connectionId, ConcurrentQueue<Message> target)
        {
            try
            {
                var stream = tcp.GetStream();
                var header = new byte[4];
                while (true)
                {
                    stream.ReadExactly(header, 0, 4);
                    int size = BinaryPrimitives.ReadInt32BigEndian(header);
                    if (size < 0 || size > MaxMessageSize)
                    {
                        Debug.Log("Telepathy: dropping connection " + connectionId + ", message of " + size + " bytes exceeds " + MaxMessageSize);
                        break;
                    }
                    var data = new byte[size];
                    stream.ReadExactly(data, 0, size);
                    target.Enqueue(new Message(connectionId, EventType.Data, data));
                }
            }
            catch (Exception) { } // closed by either side
            tcp.Close();
        }

        protected static void Background(ThreadStart work) => new Thread(work) { IsBackground = true }.Start();
    }

    public class Server : Common
    {
        private readonly Dictionary<int, TcpClient> clients = new Dictionary<int, TcpClient>();
        private volatile TcpListener listener;
        private int lastConnectionId;

        public bool Active => listener != null;

        // Listens on all addresses (IPv6 and IPv4 where the system has both). False when already
        // active or the port can't be had.
        public bool Start(int port)
        {
            if (Active) return false;
            var l = TcpListener.Create(port);
            try { l.Start(); }
            catch (SocketException e)
            {
                Debug.LogError("Telepathy: server could not listen on port " + port + ": " + e.Message);
                return false;
            }
            var q = queue = new ConcurrentQueue<Message>();
            listener = l;
            Background(() => AcceptLoop(l, q));
            return true;
        }

        private void AcceptLoop(TcpListener l, ConcurrentQueue<Message> q)
        {
            while (true)
            {
                TcpClient tcp;
                try { tcp = l.AcceptTcpClient(); }
                catch (Exception) { return; } // stopped
                tcp.NoDelay = true;
                tcp.SendTimeout = 5000;
                int id;
                lock (clients)
                {
                    if (listener != l) { tcp.Close(); return; }
                    id = ++lastConnectionId;
                    clients[id] = tcp;
                    q.Enqueue(new Message(id, EventType.Connected, null));
                }
                Background(() =>
                {
                    ReceiveLoop(tcp, id, q);
                    lock (clients) clients.Remove(id);
                    q.Enqueue(new Message(id, EventType.Disconnected, null));
                });
            }
        }

        // False for an unknown connection, a message over MaxMessageSize or a failed write.
        public bool Send(int connectionId, byte[] data)
        {
            TcpClient tcp;
            lock (clients) clients.TryGetValue(connectionId, out tcp);
            return SendFrame(tcp, data);
        }

        public void Stop()
        {
            TcpListener l;
            lock (clients)
            {
                l = listener;
                listener = null;
                foreach (var tcp in clients.Values) tcp.Close();
                clients.Clear();
            }
            l?.Stop();
        }
    }

    public class Client : Common
    {
        private volatile TcpClient tcp;
        private volatile bool connected, connecting;

        public bool Connected => connected;

        // Connects on a background thread, then queues Connected (or Disconnected on failure).
        public void Connect(string ip, int port)
        {
            if (connecting || connected) return;
            connecting = true;
            var q = queue = new ConcurrentQueue<Message>(); // nothing left over from an earlier connection
            var c = tcp = new TcpClient { NoDelay = true, SendTimeout = 5000 };
            Background(() =>
            {
                try { c.Connect(ip, port); }
                catch (Exception e)
                {
                    c.Close();
                    if (tcp != c) return; // Disconnect() was called meanwhile
                    Debug.Log("Telepathy: could not connect to " + ip + ":" + port + ": " + e.Message);
                    connecting = false;
                    q.Enqueue(new Message(0, EventType.Disconnected, null));
                    return;
                }
                if (tcp != c) { c.Close(); return; }
                connected = true;
                connecting = false;
                q.Enqueue(new Message(0, EventType.Connected, null));
                ReceiveLoop(c, 0, q);
                if (tcp != c) return; // our own Disconnect(): nothing queued
                connected = false;
                q.Enqueue(new Message(0, EventType.Disconnected, null));
            });
        }

        public bool Send(byte[] data) => connected && SendFrame(tcp, data);

        // Closes the connection (or the attempt); queues nothing.
        public void Disconnect()
        {
            var c = tcp;
            tcp = null;
            connected = connecting = false;
            c?.Close();
        }
    }
}
