/*
 * Keeps a WebSocket text link to the game server and turns its frames into named events for
 * registered handlers. Start reads a version number that chooses the port, then PingCoroutine
 * polls the server over HTTP, beginning with a one-time version check; the first successful ping
 * calls Connect. ConnectSocket then reads frames once per frame, splits "name|json" text into
 * SocketIOEvent objects and queues them, and it sends a Ping about every second. Update restarts
 * the HTTP ping each time pingTimeout passes, hands queued events to the callbacks registered with
 * On, and runs queued acks. Outgoing data uses the same "name|json" form.
 */
#pragma warning disable 618

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace SocketIO
{
    public class SocketIOComponent : MonoBehaviour
    {
        /// <summary>
        /// Host used both for the HTTP ping pages and for the WebSocket address.
        /// </summary>
        public string url = "127.0.0.1";
        
        public Text status;

        /// <summary>
        /// Counts consecutive pings that ran past pingTimeout without finishing; any successful
        /// ping resets it to 0, and the second timeout in a row marks connectedToInternet false.
        /// </summary>
        int pingTimeoutCount;

        /// <summary>
        /// Set by the ping coroutine; ServerManager will not log in while it is false.
        /// </summary>
        public bool connectedToInternet;
        public bool versionChecked;

        /// <summary>
        /// Seconds a pending Ack may wait before Update drops it.
        /// </summary>
        public float ackExpirationTime = 1800f;

        #region Private Members

        /// <summary>
        /// Seconds allowed for one HTTP ping before Update counts a timeout and starts the next
        /// ping.
        /// </summary>
        [HideInInspector] public float pingTimeout = 2;

        private volatile bool connected;
        private volatile bool thPinging;
        private volatile bool thPong;
        /// <summary>
        /// True from the start of ConnectSocket until its read loop ends, so pings that succeed in
        /// the meantime do not open a second WebSocket.
        /// </summary>
        private volatile bool wsConnected;

        private Thread socketThread;
        private Thread pingThread;

        private WebSocket ws;

        private Encoder encoder;

        private Decoder decoder;

        private Parser parser;

        private Dictionary<string, List<Action<SocketIOEvent>>> handlers;
        private List<Ack> ackList;

        private int packetId;

        private object eventQueueLock;
        private Queue<SocketIOEvent> eventQueue;

        private object ackQueueLock;
        private Queue<Packet> ackQueue;

        private bool testServer = false;
        private int serverId = 0;

        private int versionId;

        private string secretKey = "YOUR_SECRET_KEY";

        /// <summary>
        /// Time the current ping started; Update measures pingTimeout from it.
        /// </summary>
        DateTime date;

        bool pingDone;

        /// <summary>
        /// Incremented for each ping, so a finishing coroutine can tell whether a newer ping has
        /// started since it began.
        /// </summary>
        int pingsCount;

        #endregion

        public WebSocket socket
        {
            get { return ws; }
        }

        public string sid { get; set; }

        public bool IsConnected
        {
            get { return connected; }
        }

        #region Unity interface
        //Awake is called when the script instance is being loaded.
        public void Awake()
        {
            encoder = new Encoder();
            decoder = new Decoder();
            parser = new Parser();

            handlers = new Dictionary<string, List<Action<SocketIOEvent>>>();
            ackList = new List<Ack>();

            sid = null;
            packetId = 0;
            wsConnected = false;

            eventQueueLock = new object();
            eventQueue = new Queue<SocketIOEvent>();

            ackQueueLock = new object();
            ackQueue = new Queue<Packet>();

            connected = false;
        }

        //Start is called just before any of the Update methods is called the first time.
        public void Start()
        {
            ServerVersion sc = (ServerVersion)Resources.Load("ServerVersion");
            if(sc != null)
            {
                versionId = sc.serverVersion;
            }

            testServer = false;
            // For example, versionId 7 gives serverId 1, which ConnectSocket appends to ":456" to
            // form port 4561.
            serverId = versionId % 3;

            date = DateTime.Now;
            StartCoroutine(PingCoroutine());
        }

        private void Update()
        {
            TimeSpan span = (DateTime.Now) - date;
            // Once the current ping is older than pingTimeout, an unfinished ping counts as a
            // timeout, and in either case a new ping starts, so pings repeat about every
            // pingTimeout seconds. With the default of 2, two hung pings in a row call PingFailed.
            if (span.TotalMilliseconds / 1000f > pingTimeout)
            {
                if (!pingDone)
                {
                    ++pingTimeoutCount;

                    Debug.LogWarning("Ping time out num: " + pingTimeoutCount);
                    if(pingTimeoutCount > 1)
                    {
                        connectedToInternet = false;

                        if (ServerManager.instance != null)
                        {
                            ServerManager.instance.PingFailed();
                        }
                    }
                }

                StartCoroutine(PingCoroutine());
            }

            // Queued incoming events are dispatched here in arrival order to the callbacks
            // registered with On.
            lock (eventQueueLock)
            {
                while (eventQueue.Count > 0)
                {
                    EmitEvent(eventQueue.Dequeue());
                }
            }

            lock (ackQueueLock)
            {
                while (ackQueue.Count > 0)
                {
                    InvokeAck(ackQueue.Dequeue());
                }
            }

            // Only the oldest Ack, at index 0, is checked, so at most one expired Ack is removed
            // per frame.
            if (ackList.Count == 0) return;
            if (!(DateTime.Now.Subtract(ackList[0].time).TotalSeconds >= ackExpirationTime)) return;
            ackList.RemoveAt(0);
        }

        IEnumerator PingCoroutine()
        {
            ++pingsCount;

            int currentPing = pingsCount;

            pingDone = false;
            date = DateTime.Now;

            WWW www;
            // Until one request succeeds, the check page receives the version, the test flag and
            // an MD5 hash of the version followed by secretKey; after that only the ping page is
            // fetched.
            if (versionChecked)
            {
                www = new WWW("http://" + url + "/ping.php");
            }
            else
            {
                string hash = MD5.Md5Sum(versionId + secretKey);
                www = new WWW("http://" + url + "/checkServer.php?version=" + versionId + "&testServer=" + (!testServer ? "0" : "1") + "&hash=" + hash);
            }

            yield return www;

            if(!versionChecked)
            {
                Debug.Log(www.error + " " + www.text);
            }

            if (www.error == null)
            {
                versionChecked = true;
                pingDone = true;
                status.text = "PingTime: " + (DateTime.Now - date).TotalMilliseconds + "ms\nResponse: " + www.text + "\nTime: " + DateTime.Now.TimeOfDay.ToString ();
                connectedToInternet = true;
                pingTimeoutCount = 0;
                // Connects only when no socket is open and no ConnectSocket loop is running.
                if (!connected && !wsConnected)
                    Connect();
            }
            else
            {
                // On failure the timer restarts only if no newer ping has begun, so the next ping
                // and timeout check wait another pingTimeout seconds; a superseded ping leaves the
                // timer alone.
                if (pingsCount == currentPing)
                {
                    date = DateTime.Now;
                }
            }
        }

        //OnDestroy is called when the MonoBehaviour will be destroyed.
        public void OnDestroy()
        {
            if (socketThread != null)
            {
                socketThread.Abort();
            }

            if (pingThread != null)
            {
                pingThread.Abort();
            }
        }

        // called first
        public void OnApplicationQuit()
        {
            Close();
        }
        #endregion

        #region Public Interface

        public void Connect()
        {
            StartCoroutine(ConnectSocket());
        }

        public void Close()
        {
            // Only clears the flag; the WebSocket itself is closed when ConnectSocket's loop ends.
            connected = false;
        }

        public void On(string ev, Action<SocketIOEvent> callback)
        {
            // Several callbacks can share one event name, and they run in the order they were
            // added.
            if (!handlers.ContainsKey(ev))
            {
                handlers[ev] = new List<Action<SocketIOEvent>>();
            }

            handlers[ev].Add(callback);
        }

        public void Off(string ev, Action<SocketIOEvent> callback)
        {
            // Removes one registration of callback and drops the name entirely when its list
            // becomes empty; unknown names or callbacks are ignored.
            if (!handlers.ContainsKey(ev))
            {
                return;
            }

            List<Action<SocketIOEvent>> l = handlers[ev];
            if (!l.Contains(callback))
            {
                return;
            }

            l.Remove(callback);
            if (l.Count == 0)
            {
                handlers.Remove(ev);
            }
        }

        public void Emit(string ev)
        {
            socket.SendString(ev);
        }

        public void EmitStr(string ev, string data)
        {
            socket.SendString(ev + data);
        }

        public void Emit(string ev, JSONObject data)
        {
            // The frame is the event name, a '|' and the JSON text. RemoveBadChars runs on the
            // result of data.Copy() rather than on data itself, and incoming frames get the
            // matching ParseBadChars.
            JSONObject newData = data.Copy();
            JSONExtensions.RemoveBadChars(newData);
            socket.SendString(ev + "|" + newData);
        }

        public void KillServer()
        {
            socket.SendString("KillServer|KillServer\n\"");
        }

        #endregion

        #region Private Methods

        IEnumerator ConnectSocket()
        {
            // Set before the first yield, so pings that finish during the connect wait see that a
            // connection attempt is already running.
            wsConnected = true;
            Debug.Log("ConnectSocket1: " + ServerManager.instance.time);
            ws = new WebSocket(new Uri("ws://" + url + ":456" + serverId));
            yield return StartCoroutine(ws.Connect());
            Debug.Log("ConnectSocket2: " + ServerManager.instance.time + " " + ws.error);

            ws.SendString("Hi");

            float pingDeltaTime = 0;

            float receiveDeltaTime = -1;

            while (true)
            {
                string message = ws.RecvString();
                if(message != null)
                {
                    // The first frame of any kind marks the link open and raises the open event,
                    // which ServerManager uses to log in.
                    if (!connected)
                    {
                        OnOpen();
                        Debug.Log("Connected to socket");
                        connected = true;
                    }

                    receiveDeltaTime = 0;
                        
                    // Splits at the first '|': the text before it becomes the event name and the
                    // rest is parsed as JSON, so "login|{"a":1}" gives the event login with data
                    // {"a":1}. Setting i past the end stops the loop, so afterwards i equals
                    // message.Length only when no '|' was found, and then the whole frame becomes
                    // a name-only event.
                    int i = 0;
                    for (i = 0; i < message.Length; i++)
                    {
                        if (message[i] == '|')
                        {
                            JSONObject data = JSONObject.Create(message.Substring(i + 1, message.Length - i - 1), -2, false, false);
                            JSONExtensions.ParseBadChars(data);
                            eventQueue.Enqueue(new SocketIOEvent(message.Substring(0, i), data));
                            i = message.Length + 100;
                        }
                    }

                    if (i == message.Length)
                        eventQueue.Enqueue(new SocketIOEvent(message));
                }
                    // Runs on every pass whether or not a frame arrived. Each frame adds at most
                    // 0.5 s, so a long stall counts as half a second. Five seconds without a frame
                    // end the loop; before the first frame it takes six, because the count starts
                    // at -1.
                    receiveDeltaTime += Mathf.Min (Time.unscaledDeltaTime, 0.5f);

                if (receiveDeltaTime > 5 || ws.error != null)
                {
                    if (ws.error != null)
                    {
                        Debug.Log("Error: " + ws.error);
                    }
                    else
                    {
                        Debug.Log("Socket TimeOut");
                    }

                    if (ServerManager.instance != null)
                    {
                        ServerManager.instance.Disconnected();
                    }

                    break;
                }
                    
                pingDeltaTime += Mathf.Min(Time.unscaledDeltaTime, 0.5f);

                // A Ping frame is emitted about once per second of clamped frame time.
                if (pingDeltaTime >= 1)
                {
                    pingDeltaTime = 0;
                    Emit("Ping");
                }

                yield return null;
            }
            // Clearing wsConnected and connected lets the next successful ping open a new socket,
            // whose first frame raises open again.
            ws.Close();
            wsConnected = false;
            Close();
        }

        private void EmitClose()
        {
            socket.SendString("Close");
        }

        private void OnOpen()
        {
            EmitEvent("open");
        }

        private void HandleOpen(Packet packet)
        {
            sid = packet.json["sid"].str;
            EmitEvent("open");
        }

        private void HandleMessage(Packet packet)
        {
            // An ACK packet is queued for InvokeAck only when a pending Ack has the same id, and
            // is otherwise dropped. EVENT packets are parsed and queued for Update, and packets
            // without JSON are ignored.
            if (packet.json == null)
                return;

            if (packet.socketPacketType == SocketPacketType.ACK)
            {
                for (int i = 0; i < ackList.Count; i++)
                {
                    if (ackList[i].packetId != packet.id)
                    {
                        continue;
                    }

                    lock (ackQueueLock)
                    {
                        ackQueue.Enqueue(packet);
                    }
                    return;
                }
            }

            if (packet.socketPacketType == SocketPacketType.EVENT)
            {
                SocketIOEvent ev = parser.Parse(packet.json);
                lock (eventQueueLock)
                {
                    eventQueue.Enqueue(ev);
                }
            }
        }

        private void OnError(object sender)
        {
            EmitEvent("error");
        }

        private void OnClose(object sender)
        {
            EmitEvent("close");
        }

        private void EmitEvent(string type)
        {
            EmitEvent(new SocketIOEvent(type));
        }

        private void EmitEvent(SocketIOEvent ev)
        {
            // Loops over a copy of the handler list, so handlers may call On or Off for this name
            // while it runs. An exception in one handler is swallowed and logged only in the
            // editor, and the remaining handlers still run.
            if (!handlers.ContainsKey(ev.name))
            {
                return;
            }

            foreach (Action<SocketIOEvent> handler in handlers[ev.name].ToArray())
            {
                try
                {
                    handler(ev);
                }
                catch (Exception ex)
                {
                    if (Application.isEditor)
                    {
                        Debug.LogException(ex);
                    }
                }
            }
        }

        private void InvokeAck(Packet packet)
        {
            // Removes the matching Ack before invoking it, so each Ack runs at most once; a packet
            // with no matching id does nothing.
            for (int i = 0; i < ackList.Count; i++)
            {
                if (ackList[i].packetId != packet.id)
                {
                    continue;
                }

                Ack ack = ackList[i];
                ackList.RemoveAt(i);

                ack.Invoke(packet.json);
                return;
            }
        }

        #endregion
    }
}
