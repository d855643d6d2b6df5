/*
 * TCP client and server modules driven by positional Arguments. TcpSender connects and writes a
 * byte payload; unless told not to, it then reads whatever reply arrives and returns it as an
 * ActionResult, which ToNode turns into an ok, text and data map. TcpServer serves one client at a
 * time on a background task. It replies to a received message only when its bytes exactly equal a
 * registered request. Both record socket errors in a LastError argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace till.runtime {
    internal class ActionResult {
        internal bool Success = false;
        internal TextBuffer Payload;
        /// <summary>
        /// Without a payload, text and data are an empty string and ListFactory.EmptyList rather
        /// than absent keys.
        /// </summary>
        internal MapValue ToNode() {
            var node = new MapValue();
            node.Members["ok"] = ScalarFactory.BoolScalar(Success);
            if(Payload != null) {
                node.Members["text"] = ScalarFactory.StringScalar(Payload.Text);
                node.Members["data"] = CollectionUtil.FromByteArray(Payload.Bytes);
            }
            else {
                node.Members["text"] = ScalarFactory.EmptyStringScalar;
                node.Members["data"] = ListFactory.EmptyList;
            }
            return node;
        }
        /// <summary>
        /// Built once and returned as the same MapValue on every access, so a change to it is seen
        /// by every user.
        /// </summary>
        internal static MapValue Default = new ActionResult().ToNode();
    }
    internal class TextBuffer {
        public TextBuffer() { }
        internal string Text = "";
        internal byte[] Bytes;
        /// <summary>
        /// ASCII decoding turns each byte above 127 into a question mark.
        /// </summary>
        internal void DecodeText() { Text = Encoding.ASCII.GetString(Bytes, 0, Bytes.Length); }
    }
    /// <summary>
    /// Arguments: [0] host, [1] port, [2] reconnect before every send, [3] connected flag written
    /// back, [4] last error text.
    /// </summary>
    internal class TcpSender : ModuleBase { // client
        private const int BufferSize = 1024;
        private readonly byte[] buffer = new byte[BufferSize];
        private readonly List<byte> received = new List<byte>();
        internal TcpClient client;
        internal NetworkStream stream;
        internal string Host { get { return ItemChecks.ItemToText(Arguments[0]); } }
        internal int Port { get { return ItemChecks.ItemToInt(Arguments[1]); } }
        internal bool AutoConnect { get { return ItemChecks.ItemIsTruthy(Arguments[2]); } }
        internal bool Connected { get { return ItemChecks.ItemIsTruthy(Arguments[3]); } set { ScalarFactory.SetBoolValue(Arguments[3] as Scalar, value); } }
        internal string LastError { get { return ItemChecks.ItemToText(Arguments[4]); } set { ScalarFactory.SetStringValue(Arguments[4] as Scalar, value); } }
        internal override void Initialize() {
            client = new TcpClient();
            client.SendTimeout = 1000;
        }
        /// <summary>
        /// The current client is closed first. The TcpClient constructor either connects or throws.
        /// A throw records the message and clears retry, so the loop ends after that pass, while a
        /// connected client breaks out at once.
        /// </summary>
        internal void Connect() {
            client.Close();
            var attempts = 3;
            var retry = true;
            while(retry) {
                try {
                    client = new TcpClient(Host, Port);
                }
                catch(Exception ex) {
                    LastError = ex.Message;
                    retry = false;
                }
                if(client.Client?.Connected != true && --attempts != 0)
                    Thread.Sleep(100);
                else break;
            }
            // Connected reflects the socket state, so a failed attempt leaves it false.
            Connected = client.Client?.Connected == true;
        }
        internal void Disconnect() {
            if(stream != null)
                stream.Close();
            client.Close();
        }
        internal ActionResult SendText(string text, bool noReply = false) {
            return Send(Encoding.ASCII.GetBytes(text), noReply);
        }
        internal ActionResult SendBytes(byte[] data, bool noReply = false) {
            return Send(data, noReply);
        }
        private ActionResult Send(byte[] data, bool noReply = false) {
            var success = true;
            var result = new ActionResult();
            // Connected is refreshed from the socket before each send. With AutoConnect set, a new
            // connection is made every time; otherwise one is made only when the socket is down.
            Connected = client.Client?.Connected == true;
            if(AutoConnect || !Connected)
                Connect();
            if(Connected) {
                try {
                    stream = client.GetStream();
                    // A write that takes longer than 100 ms throws and is reported as a failed
                    // send.
                    stream.WriteTimeout = 100;
                    stream.Write(data, 0, data.Length);
                }
                catch(Exception ex) {
                    success = false;
                    LastError = ex.Message;
                }
                if(!noReply & success) {
                    success = true;
                    try {
                        received.Clear();
                        // The first Read blocks until data arrives or the peer closes. Further
                        // reads run only while bytes are already waiting, so the reply is whatever
                        // has arrived by then. A closed peer gives zero bytes and an empty
                        // payload.
                        do {
                            received.AddRange(buffer.Take(stream.Read(buffer, 0, BufferSize)));
                        } while(stream.DataAvailable);
                        result.Payload = new TextBuffer() { Bytes = received.ToArray() };
                        result.Payload.DecodeText();
                    }
                    catch(Exception ex) {
                        success = false;
                        Connected = false; // bez sensu retry przy czytaniu
                        LastError = ex.Message;
                    }
                    finally {
                        // A read failure closes the stream and the client, so the next send
                        // reconnects because Connected is false.
                        if(!success) {
                            stream.Close();
                            client.Close();
                        }
                    }
                }
            }
            // With noReply, success depends only on the write and the connection, and the result
            // carries no payload.
            result.Success = success && Connected;
            return result;
        }
    }
    internal class ReceivedMatch {
        internal bool Matched = false;
        internal int Index = 0;
    }
    /// <summary>
    /// Arguments: [0] IP address text parsed by IPAddress.Parse, so not a host name, [1] port, [2]
    /// close each client after one exchange, [3] listening flag, [4] last error.
    /// </summary>
    internal class TcpServer : ModuleBase { // server
        /// <summary>
        /// The three lists are parallel and kept aligned by AddResponse: index i pairs a request
        /// with its reply.
        /// </summary>
        private readonly List<byte[]> requests = new List<byte[]>();
        private readonly List<byte[]> responses = new List<byte[]>();
        private readonly List<int> responseLengths = new List<int>();
        private TcpListener listener;
        private bool connected = false;
        private Task task;
        internal string Host { get { return ItemChecks.ItemToText(Arguments[0]); } }
        internal int Port { get { return ItemChecks.ItemToInt(Arguments[1]); } }
        internal bool CloseAfter { get { return ItemChecks.ItemIsTruthy(Arguments[2]); } }
        internal bool Listening { get { return ItemChecks.ItemIsTruthy(Arguments[3]); } set { ScalarFactory.SetBoolValue(Arguments[3] as Scalar, value); } }
        internal string LastError { get { return ItemChecks.ItemToText(Arguments[4]); } set { ScalarFactory.SetStringValue(Arguments[4] as Scalar, value); } }
        internal override void Initialize() {
            listener = new TcpListener(IPAddress.Parse(Host), Port);
            // The task is created but not started. Listen starts it, and Task.Start throws if
            // called on it a second time.
            task = new Task(() => {
                const int bufferSize = 1024;
                var buffer = new byte[bufferSize];
                var received = new List<byte>();
                var linger = new LingerOption(true, 10);
                TcpClient client = null;
                NetworkStream stream = null;
                while(true) {
                    try {
                        // Only one client is served at a time. The next one is accepted only after
                        // the current one has been dropped.
                        if(!connected) {
                            client?.Close();
                            client = listener.AcceptTcpClient();
                            connected = true;
                            stream = client.GetStream();
                            stream.WriteTimeout = 100;
                        }
                        received.Clear();
                        ReceivedMatch match;
                        do {
                            int count;
                            if((count = stream.Read(buffer, 0, bufferSize)) > 0)
                                received.AddRange(buffer.Take(count));
                            else connected = false;
                        } while(stream.DataAvailable);
                        // Matching runs on whatever was gathered, even when a zero-byte read has
                        // just marked the peer as gone.
                        match = FindMatch(received.ToArray());
                        if(match.Matched)
                            stream.Write(responses[match.Index], 0, responseLengths[match.Index]);
                        if(CloseAfter) {
                            connected = false;
                            client.Close();
                        }
                    }
                    catch(Exception ex) {
                        // Any error drops the client and is recorded, and the loop goes on to
                        // accept the next one.
                        connected = false;
                        LastError = ex.Message;
                    }
                }
            });
        }
        internal void AddResponse(byte[] request, byte[] response) {
            requests.Add(request);
            responses.Add(response);
            responseLengths.Add(response.Length);
        }
        internal void Listen() {
            Listening = true;
            try {
                listener.Start();
            }
            catch(Exception ex) {
                Listening = false;
                LastError = ex.Message;
            }
            finally {
                // The serve task starts only when the listener started.
                if(Listening)
                    StartTask();
            }
        }
        internal void StartTask() { task.Start(); }
        /// <summary>
        /// Requests are compared by length first, then byte by byte, and the first in registration
        /// order wins. With [1,2] and [1] registered, a received [1] skips the first by length and
        /// matches index 1.
        /// </summary>
        private ReceivedMatch FindMatch(byte[] received) {
            var match = new ReceivedMatch();
            int length = received.Length, index = -1;
            foreach(var request in requests) {
                index++;
                if((length == request.Length)) {
                    int position = 0, requestLength = request.Length;
                    while((position < requestLength) && (request[position] == received[position]))
                        position++;
                    if(position == requestLength) {
                        match.Matched = true;
                        match.Index = index;
                        break;
                    }
                }
            }
            return match;
        }
    }
}
