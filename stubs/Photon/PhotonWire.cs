// Stand-in for the transport under PUN 2 (Photon's peer and protocol, not a public Photon API):
// one TCP link from this game process to the relay in stubs/Server (PhotonRelay.cs), and the
// type-tagged encoding of the values that cross it.
//
// Wire: one JSON object a line (UTF-8, '\n'). Client to relay: {"op":...}; relay to client:
// {"ev":...}. Game values (RPC arguments, serialized view data, instantiation data, custom
// properties) are type-tagged so the receiver rebuilds the exact types:
//   null | ["b",bool] | ["y",byte] | ["h",short] | ["i",int] | ["l",long] | ["f",float] |
//   ["d",double] | ["s",string] | ["v2",[x,y]] | ["v3",[x,y,z]] | ["q",[x,y,z,w]] |
//   ["p",actorNumber] (a Player) | ["ba",base64] (byte[]) | ["ia",[..]] (int[]) |
//   ["fa",[..]] (float[]) | ["za",[..]] (bool[]) | ["sa",[..]] (string[]) | ["v3a",[[x,y,z],..]] |
//   ["oa",[tagged,..]] (object[]) | ["H",[[tagged key,tagged value],..]] (Hashtable).
// Enums travel as their int value. Any other type is refused, as Photon refuses it.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Photon.Realtime;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon.Pun
{
    /// <summary>The link to the relay: a reader thread fills Inbox; the frame loop empties it.</summary>
    internal sealed class PhotonConnection
    {
        public readonly ConcurrentQueue<JObject> Inbox = new ConcurrentQueue<JObject>();

        private readonly object m_lock = new object();
        private readonly List<string> m_unsent = new List<string>();
        private readonly Stopwatch m_clock = Stopwatch.StartNew();
        private TcpClient m_client;
        private StreamWriter m_writer;
        private volatile bool m_closed;

        /// <summary>Round trip of the last ping, in milliseconds.</summary>
        public volatile int Ping;

        public long ClockMilliseconds => m_clock.ElapsedMilliseconds;

        /// <summary>Connects in the background; hello goes first, then whatever Send queued meanwhile.</summary>
        public void Open(string host, int port, JObject hello)
        {
            Task.Run(() =>
            {
                try
                {
                    var client = new TcpClient { NoDelay = true };
                    client.Connect(host, port);
                    var stream = client.GetStream();
                    var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n" };
                    lock (m_lock)
                    {
                        if (m_closed) { client.Close(); return; }
                        m_client = client;
                        m_writer = writer;
                        m_writer.WriteLine(hello.ToString(Formatting.None));
                        foreach (var line in m_unsent) m_writer.WriteLine(line);
                        m_unsent.Clear();
                        m_writer.Flush();
                    }
                    var reader = new Thread(() => ReadLoop(new StreamReader(stream, new UTF8Encoding(false))))
                    {
                        IsBackground = true,
                        Name = "Photon relay reader",
                    };
                    reader.Start();
                }
                catch (Exception e)
                {
                    if (!m_closed) Inbox.Enqueue(new JObject { ["ev"] = "connectFailed", ["message"] = e.Message });
                }
            });
        }

        public void Send(JObject message)
        {
            string line = message.ToString(Formatting.None);
            lock (m_lock)
            {
                if (m_closed) return;
                if (m_writer == null) { m_unsent.Add(line); return; }
                try
                {
                    m_writer.WriteLine(line);
                    m_writer.Flush();
                }
                catch (Exception e)
                {
                    LostLink("exception", e.Message);
                }
            }
        }

        /// <summary>Closes the link; nothing more is read or sent.</summary>
        public void Close()
        {
            lock (m_lock)
            {
                m_closed = true;
                try { m_client?.Close(); } catch (Exception) { }
            }
        }

        private void ReadLoop(StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var message = PhotonCodec.Parse(line);
                    if ((string)message["ev"] == "pong")
                    {
                        Ping = (int)(ClockMilliseconds - (long)message["t"]);
                        continue;
                    }
                    Inbox.Enqueue(message);
                }
                LostLink("server", "the relay closed the connection");
            }
            catch (Exception e)
            {
                LostLink("exception", e.Message);
            }
        }

        private void LostLink(string cause, string message)
        {
            if (m_closed) return;
            m_closed = true;
            try { m_client?.Close(); } catch (Exception) { }
            Inbox.Enqueue(new JObject { ["ev"] = "closed", ["cause"] = cause, ["message"] = message });
        }
    }

    /// <summary>Type-tagged JSON for the values that cross the wire.</summary>
    internal static class PhotonCodec
    {
        public static JObject Parse(string line)
        {
            using (var reader = new JsonTextReader(new StringReader(line)) { DateParseHandling = DateParseHandling.None })
            {
                return JObject.Load(reader);
            }
        }

        public static JArray EncodeArray(object[] values)
        {
            var array = new JArray();
            if (values != null) foreach (var v in values) array.Add(Encode(v));
            return array;
        }

        public static object[] DecodeArray(JToken token) =>
            token is JArray array ? array.Select(Decode).ToArray() : new object[0];

        public static JToken Encode(object value)
        {
            switch (value)
            {
                case null: return JValue.CreateNull();
                case bool b: return Tag("b", b);
                case byte y: return Tag("y", y);
                case short h: return Tag("h", h);
                case int i: return Tag("i", i);
                case long l: return Tag("l", l);
                case float f: return Tag("f", Number(f));
                case double d: return Tag("d", Number(d));
                case string s: return Tag("s", s);
                case Enum e: return Tag("i", Convert.ToInt32(e, CultureInfo.InvariantCulture));
                case Vector2 v2: return Tag("v2", new JArray(Number(v2.x), Number(v2.y)));
                case Vector3 v3: return Tag("v3", Vec(v3));
                case Quaternion q: return Tag("q", new JArray(Number(q.x), Number(q.y), Number(q.z), Number(q.w)));
                case Player p: return Tag("p", p.ActorNumber);
                case byte[] ba: return Tag("ba", Convert.ToBase64String(ba));
                case int[] ia: return Tag("ia", new JArray(ia));
                case float[] fa: return Tag("fa", new JArray(fa.Select(Number)));
                case bool[] za: return Tag("za", new JArray(za));
                case string[] sa: return Tag("sa", new JArray(sa.Cast<object>().ToArray()));
                case Vector3[] v3a: return Tag("v3a", new JArray(v3a.Select(Vec)));
                case object[] oa: return Tag("oa", EncodeArray(oa));
                case Hashtable table:
                    return Tag("H", new JArray(table.Select(kv => new JArray(Encode(kv.Key), Encode(kv.Value)))));
                default:
                    throw new InvalidOperationException($"cannot serialize(): {value.GetType()} (the Photon stand-in sends bool, byte, short, int, long, float, double, string, Vector2, Vector3, Quaternion, Player, their arrays, object[] and Hashtable)");
            }
        }

        public static object Decode(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null) return null;
            var pair = (JArray)token;
            string tag = (string)pair[0];
            JToken v = pair[1];
            switch (tag)
            {
                case "b": return (bool)v;
                case "y": return (byte)v;
                case "h": return (short)v;
                case "i": return (int)v;
                case "l": return (long)v;
                case "f": return Float(v);
                case "d": return Convert.ToDouble(((JValue)v).Value, CultureInfo.InvariantCulture);
                case "s": return (string)v;
                case "v2": return new Vector2(Float(v[0]), Float(v[1]));
                case "v3": return ToVec(v);
                case "q": return new Quaternion(Float(v[0]), Float(v[1]), Float(v[2]), Float(v[3]));
                case "p": return PhotonNetwork.FindPlayer((int)v);
                case "ba": return Convert.FromBase64String((string)v);
                case "ia": return v.Select(x => (int)x).ToArray();
                case "fa": return v.Select(Float).ToArray();
                case "za": return v.Select(x => (bool)x).ToArray();
                case "sa": return v.Select(x => (string)x).ToArray();
                case "v3a": return v.Select(ToVec).ToArray();
                case "oa": return DecodeArray(v);
                case "H":
                    var table = new Hashtable();
                    foreach (var kv in v) table[Decode(kv[0])] = Decode(kv[1]);
                    return table;
                default:
                    throw new InvalidDataException("unknown value tag " + tag);
            }
        }

        /// <summary>Custom properties on the wire: an object of string keys and tagged values (null removes).</summary>
        public static JObject EncodeProperties(Hashtable properties)
        {
            var json = new JObject();
            if (properties != null) foreach (var kv in properties) json[Convert.ToString(kv.Key, CultureInfo.InvariantCulture)] = Encode(kv.Value);
            return json;
        }

        /// <summary>Merges properties into a table, as Photon does: a null value removes the key.</summary>
        public static void MergeProperties(Hashtable into, JToken properties)
        {
            if (!(properties is JObject json)) return;
            foreach (var p in json.Properties())
            {
                object value = Decode(p.Value);
                if (value == null) into.Remove(p.Name);
                else into[p.Name] = value;
            }
        }

        private static JArray Tag(string tag, object value) => new JArray(tag, value is JToken t ? t : new JValue(value));

        // Floats go as their exact double value (or "NaN"/"Infinity" text), so they come back bit-exact.
        private static JToken Number(float f) => float.IsFinite(f) ? new JValue((double)f) : new JValue(f.ToString(CultureInfo.InvariantCulture));
        private static JToken Number(double d) => double.IsFinite(d) ? new JValue(d) : new JValue(d.ToString(CultureInfo.InvariantCulture));
        private static JArray Vec(Vector3 v) => new JArray(Number(v.x), Number(v.y), Number(v.z));
        private static Vector3 ToVec(JToken v) => new Vector3(Float(v[0]), Float(v[1]), Float(v[2]));
        private static float Float(JToken v) => (float)Convert.ToDouble(((JValue)v).Value, CultureInfo.InvariantCulture);
    }
}
