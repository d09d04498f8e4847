// Part of the engine stand-in for UnityEngine: UnityEngine.Networking - UnityWebRequest and WWWForm
// over a real HttpClient, and the UNET NetworkTransport types (compile-only, they do nothing).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();
        internal readonly List<KeyValuePair<string, byte[]>> m_Binary = new List<KeyValuePair<string, byte[]>>();

        public WWWForm()
        {
        }

        public void AddField(string fieldName, string value)
        {
            m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public void AddBinaryData(string fieldName, byte[] contents)
        {
            m_Binary.Add(new KeyValuePair<string, byte[]>(fieldName, contents ?? new byte[0]));
        }

        internal HttpContent ToContent()
        {
            if (m_Binary.Count == 0)
            {
                return new FormUrlEncodedContent(m_Fields);
            }
            MultipartFormDataContent content = new MultipartFormDataContent();
            foreach (KeyValuePair<string, string> f in m_Fields)
            {
                content.Add(new StringContent(f.Value, Encoding.UTF8), f.Key);
            }
            foreach (KeyValuePair<string, byte[]> b in m_Binary)
            {
                content.Add(new ByteArrayContent(b.Value), b.Key, b.Key + ".dat");
            }
            return content;
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal string m_Text = "";

        public string text
        {
            get { return m_Text; }
        }
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Every request shares one client with a ten-second timeout, after which it fails with
        /// "Request timeout"; Unity's own timeout defaults to zero, which means no timeout.
        /// </summary>
        private static readonly HttpClient s_Client = new HttpClient() { Timeout = TimeSpan.FromSeconds(10) };

        private readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        private WWWForm m_Form;
        private volatile AsyncOperation m_Operation;

        public string method { get; set; }
        public string url { get; set; }
        public long responseCode { get; private set; }
        public bool isError { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; private set; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri)
        {
            UnityWebRequest r = new UnityWebRequest();
            r.method = "GET";
            r.url = uri;
            return r;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            UnityWebRequest r = new UnityWebRequest();
            r.method = "POST";
            r.url = uri;
            r.m_Form = formData ?? new WWWForm();
            return r;
        }

        public void SetRequestHeader(string name, string value)
        {
            m_Headers[name] = value;
        }

        public AsyncOperation Send()
        {
            if (m_Operation != null)
            {
                return m_Operation;
            }
            AsyncOperation op = new AsyncOperation();
            m_Operation = op;
            HttpRequestMessage request;
            try
            {
                request = new HttpRequestMessage(method == "POST" ? HttpMethod.Post : HttpMethod.Get, url);
                if (m_Form != null)
                {
                    request.Content = m_Form.ToContent();
                }
                foreach (KeyValuePair<string, string> h in m_Headers)
                {
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                    {
                        request.Content.Headers.Remove(h.Key);
                        request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
            }
            catch (Exception e)
            {
                Fail(e.Message);
                op.isDone = true;
                return op;
            }
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage response = await s_Client.SendAsync(request).ConfigureAwait(false))
                    {
                        string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        int code = (int)response.StatusCode;
                        downloadHandler.m_Text = text ?? "";
                        responseCode = code;
                        if (code >= 400)
                        {
                            isError = true;
                            error = code + " " + response.ReasonPhrase;
                        }
                    }
                }
                catch (Exception e)
                {
                    Fail(e is TaskCanceledException ? "Request timeout" : e.Message);
                }
                finally
                {
                    request.Dispose();
                    op.isDone = true;
                }
            });
            return op;
        }

        private void Fail(string message)
        {
            responseCode = 0;
            isError = true;
            error = message;
        }

        /// <summary>
        /// Dispose does nothing in this stub, while Unity's frees the resources the request holds.
        /// </summary>
        public void Dispose()
        {
        }
    }

    // ---- UNET transport: compile-only, used by NetClient which nothing calls ----

    public enum QosType
    {
        Reliable = 0,
        Unreliable = 1
    }

    public enum NetworkError
    {
        Ok = 0,
        WrongHost = 1,
        WrongConnection = 2
    }

    public enum NetworkEventType
    {
        DataEvent = 0,
        ConnectEvent = 1,
        DisconnectEvent = 2,
        Nothing = 3,
        BroadcastEvent = 4
    }

    public class GlobalConfig
    {
        public ushort MaxPacketSize { get; set; }
    }

    public class ConnectionConfig
    {
        public ushort PacketSize { get; set; }

        public byte AddChannel(QosType value)
        {
            return 0;
        }
    }

    public class HostTopology
    {
        public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
        {
        }
    }

    /// <summary>
    /// Every call here does nothing and reports error 0, and Receive and ReceiveFromHost always
    /// return Nothing, so no connect, data or disconnect event ever arrives.
    /// </summary>
    public static class NetworkTransport
    {
        public static void Init(GlobalConfig config)
        {
        }

        public static int AddHost(HostTopology topology, int port)
        {
            return 0;
        }

        public static int Connect(int hostId, string address, int port, int exeptionConnectionId, out byte error)
        {
            error = 0;
            return 0;
        }

        public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
        {
            error = 0;
            return false;
        }

        public static NetworkEventType Receive(out int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
        {
            hostId = 0;
            connectionId = 0;
            channelId = 0;
            receivedSize = 0;
            error = 0;
            return NetworkEventType.Nothing;
        }

        public static NetworkEventType ReceiveFromHost(int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
        {
            connectionId = 0;
            channelId = 0;
            receivedSize = 0;
            error = 0;
            return NetworkEventType.Nothing;
        }

        public static bool Disconnect(int hostId, int connectionId, out byte error)
        {
            error = 0;
            return false;
        }
    }
}
