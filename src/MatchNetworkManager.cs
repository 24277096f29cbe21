using System.Collections;
using UnityEngine;
using Mirror;

[AddComponentMenu("")]
public class MatchNetworkManager : NetworkManager
{
    public static MatchNetworkManager instance;
    private NetworkManager manager; 

    public override void Awake()
    {
        // A second copy, such as one from reloading the scene, destroys itself before base.Awake
        // so it never replaces the kept instance.
        if(instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        } 
        instance = this;
        base.Awake();
        DontDestroyOnLoad(gameObject);
    }

    private void OnEnable()
    {
        // Resolved here, so StartConnect fails on a null manager if called before this component
        // is enabled.
        manager = GetComponent<NetworkManager>();
    }

    #region Server System Callbacks

    /// <summary>
    /// Called on the server when a client is ready.
    /// <para>The default implementation of this function calls NetworkServer.SetClientReady() to continue the network setup process.</para>
    /// </summary>
    /// <param name="conn">Connection from client.</param>
    public override void OnServerReady(NetworkConnectionToClient conn)
    {
        // Base runs first so the client is already marked ready when NetworkController reacts.
        base.OnServerReady(conn);
        NetworkController.instance.OnServerReady(conn);
    }

    /// <summary>
    /// Called on the server when a client disconnects.
    /// <para>This is called on the Server when a Client disconnects from the Server. Use an override to decide what should happen when a disconnection is detected.</para>
    /// </summary>
    /// <param name="conn">Connection from client.</param>
    public override void OnServerDisconnect(NetworkConnectionToClient conn)
    {
        // Runs as a coroutine so NetworkController's disconnect handling can take several frames
        // and finish before base cleanup removes the connection's objects.
        base.StartCoroutine(DoServerDisconnect(conn));
    }

    IEnumerator DoServerDisconnect(NetworkConnectionToClient conn)
    {
        yield return NetworkController.instance.OnServerDisconnect(conn);
        base.OnServerDisconnect(conn);
    }
    #endregion

    #region Client System Callbacks

    /// <summary>
    /// Called on the client when connected to a server.
    /// <para>The default implementation of this function sets the client as ready and adds a player. Override the function to dictate what happens when the client connects.</para>
    /// </summary>
    public override void OnClientConnect()
    {
        base.OnClientConnect();
        NetworkController.instance.OnClientConnect();
    }

    /// <summary>
    /// Called on clients when disconnected from a server.
    /// <para>This is called on the client when it disconnects from the server. Override this function to decide what happens when the client disconnects.</para>
    /// </summary>
    public override void OnClientDisconnect()
    {
        // Notified before base teardown, while the client's state is still intact.
        NetworkController.instance.OnClientDisconnect();
        base.OnClientDisconnect();
    }
    #endregion

    #region Start & Stop Callbacks

    /// <summary>
    /// This is invoked when a server is started - including when a host is started.
    /// <para>StartServer has multiple signatures, but they all cause this hook to be called.</para>
    /// </summary>
    public override void OnStartServer()
    {
        NetworkController.instance.OnStartServer();
    }

    /// <summary>
    /// This is invoked when the client is started.
    /// </summary>
    public override void OnStartClient()
    {
        NetworkController.instance.OnStartClient();
    }

    /// <summary>
    /// This is called when a server is stopped - including when a host is stopped.
    /// </summary>
    public override void OnStopServer()
    {
        NetworkController.instance.OnStopServer();
    }

    /// <summary>
    /// This is called when a client is stopped.
    /// </summary>
    public override void OnStopClient()
    {
        NetworkController.instance.OnStopClient();
    }
    #endregion

    public void StartConnect()
    {
        manager.StartClient();
    }
}
