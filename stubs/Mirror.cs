// Replacement for Mirror (networking), small but working: it carries messages over TCP between
// processes, port 7777, a message a line: its type's name and its JSON. Received messages and
// connection events are handled on the main thread, in NetworkManager's LateUpdate. Only the
// members that the game calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using UnityEngine;

namespace Mirror
{
    public interface NetworkMessage { }

    public struct ReadyMessage : NetworkMessage { }

    internal static class Wire
    {
        internal const int port = 7777;
        internal static readonly ConcurrentQueue<Action> inbox = new();
        private static readonly JsonSerializerOptions options = new() { IncludeFields = true };

        internal static T Parse<T>(string json) => JsonSerializer.Deserialize<T>(json, options);

        internal static void Send<T>(TcpClient client, T message)
        {
            try
            {
                client.GetStream().Write(Encoding.UTF8.GetBytes($"{typeof(T).Name} {JsonSerializer.Serialize(message, options)}\n"));
            }
            catch (Exception e) when (e is IOException or ObjectDisposedException or InvalidOperationException) { }
        }

        /// <summary>Reads the lines of a connection on a thread of its own; each is handled on the main thread, and then its end.</summary>
        internal static void Read(TcpClient client, Action<string, string> received, Action closed)
        {
            new Thread(() =>
            {
                try
                {
                    var reader = new StreamReader(client.GetStream());
                    for (string line; (line = reader.ReadLine()) != null;)
                    {
                        string[] parts = line.Split(' ', 2);
                        inbox.Enqueue(() => received(parts[0], parts[1]));
                    }
                }
                catch (Exception e) when (e is IOException or ObjectDisposedException) { }
                inbox.Enqueue(closed);
            }) { IsBackground = true }.Start();
        }
    }

    public class NetworkConnectionToClient
    {
        private static int lastId;
        internal readonly TcpClient client;

        internal NetworkConnectionToClient(TcpClient client) => this.client = client;

        public int connectionId { get; } = Interlocked.Increment(ref lastId);
        public bool isReady { get; internal set; }

        public void Send<T>(T message) where T : struct, NetworkMessage => Wire.Send(client, message);
    }

    public static class NetworkServer
    {
        private static readonly Dictionary<string, Action<NetworkConnectionToClient, string>> handlers = new();
        private static readonly List<NetworkConnectionToClient> connections = new();

        public static void RegisterHandler<T>(Action<NetworkConnectionToClient, T> handler) where T : struct, NetworkMessage
        {
            handlers[typeof(T).Name] = (conn, json) => handler(conn, Wire.Parse<T>(json));
        }

        public static void SetClientReady(NetworkConnectionToClient conn) => conn.isReady = true;

        public static void SendToReady<T>(T message) where T : struct, NetworkMessage
        {
            foreach (NetworkConnectionToClient conn in connections.Where(conn => conn.isReady)) conn.Send(message);
        }

        internal static void Listen(NetworkManager manager)
        {
            TcpListener listener = TcpListener.Create(Wire.port);
            listener.Start();
            Debug.Log($"Server listening on port {Wire.port}");
            new Thread(() =>
            {
                while (true)
                {
                    var conn = new NetworkConnectionToClient(listener.AcceptTcpClient());
                    Wire.inbox.Enqueue(() => connections.Add(conn));
                    Wire.Read(conn.client, (type, json) => handlers.GetValueOrDefault(type)?.Invoke(conn, json), () => manager.OnServerDisconnect(conn));
                }
            }) { IsBackground = true }.Start();
        }

        internal static void Drop(NetworkConnectionToClient conn)
        {
            connections.Remove(conn);
            conn.client.Close();
        }
    }

    public static class NetworkClient
    {
        private static readonly Dictionary<string, Action<string>> handlers = new();
        private static TcpClient client;

        public static bool active { get; private set; }

        public static void RegisterHandler<T>(Action<T> handler) where T : struct, NetworkMessage
        {
            handlers[typeof(T).Name] = json => handler(Wire.Parse<T>(json));
        }

        public static void Send<T>(T message) where T : struct, NetworkMessage => Wire.Send(client, message);

        internal static void Connect(NetworkManager manager)
        {
            active = true;
            TcpClient connecting = client = new TcpClient();
            new Thread(() =>
            {
                try
                {
                    connecting.Connect(manager.networkAddress, Wire.port);
                }
                catch (SocketException)
                {
                    Wire.inbox.Enqueue(() => Disconnected(manager));
                    return;
                }
                Wire.inbox.Enqueue(manager.OnClientConnect);
                Wire.Read(connecting, (type, json) => handlers.GetValueOrDefault(type)?.Invoke(json), () => Disconnected(manager));
            }) { IsBackground = true }.Start();
        }

        private static void Disconnected(NetworkManager manager)
        {
            active = false;
            manager.OnClientDisconnect();
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public string networkAddress = "localhost";

        /// <summary>
        /// Empty in this stub, unlike Mirror's NetworkManager.Awake, which sets up its singleton.
        /// </summary>
        public virtual void Awake() { }

        // As in a headless build, batch mode starts the server.
        private void Start()
        {
            if (Application.isBatchMode) StartServer();
        }

        private void LateUpdate()
        {
            while (Wire.inbox.TryDequeue(out Action received)) received();
        }

        public void StartServer()
        {
            NetworkServer.RegisterHandler<ReadyMessage>((conn, _) => OnServerReady(conn));
            NetworkServer.Listen(this);
            OnStartServer();
        }

        public void StartClient()
        {
            NetworkClient.Connect(this);
            OnStartClient();
        }

        public virtual void OnServerReady(NetworkConnectionToClient conn) => NetworkServer.SetClientReady(conn);

        /// <summary>
        /// Here this only forgets and closes the connection; Mirror's version also destroys the
        /// connection's player object.
        /// </summary>
        public virtual void OnServerDisconnect(NetworkConnectionToClient conn) => NetworkServer.Drop(conn);

        public virtual void OnClientConnect() => NetworkClient.Send(new ReadyMessage());

        public virtual void OnClientDisconnect() { }

        public virtual void OnStartServer() { }

        public virtual void OnStartClient() { }

        public virtual void OnStopServer() { }

        public virtual void OnStopClient() { }
    }
}

namespace Mirror.Examples.MultipleMatch
{
    public struct MatchInfo
    {
        public Guid matchId;
        public int players;
        public int maxPlayers;
    }
}
