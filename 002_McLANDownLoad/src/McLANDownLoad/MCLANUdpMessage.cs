/*
 * Represents one UDP datagram in either direction. The wire format is a five-digit ASCII type code
 * followed by UTF-8 JSON. The byte constructor parses the JSON after skipping those five bytes,
 * while the typed constructor builds the bytes from type and data. Only the typed constructor sets
 * Type and Data.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MailChatHelper
{
    /// <summary>
    /// UDP消息、
    /// </summary>
    public class MCLANUdpMessage
    {


        public MCLANUdpMessage(IPEndPoint ipepPoint, byte[] arMessageBytes)
        {
            this._ippt_Point = ipepPoint;
            this.MessageBytes = arMessageBytes;
            // Needs at least five bytes; the leading type code is not decoded here, and malformed
            // JSON makes JObject.Parse throw.
            this.MessageJson = JObject.Parse(
                        Encoding.UTF8.GetString(
                            arMessageBytes,
                            5,
                            arMessageBytes.Length - 5));

        }
        public MCLANUdpMessage(IPEndPoint ipepPoint, MCLANUdpMessageType mclumtType, JObject joData)
        {
            this._ippt_Point = ipepPoint;
            this.Type = mclumtType;
            this.Data = joData;
            // MessageJson wraps the type name and the data, while the bytes carry only the data
            // JSON, so the two differ in shape.
            this.MessageJson = new JObject
            {
                {"type",mclumtType.ToString()},
                {"data",joData}
            };
            // Example: a type value of 7 gives the prefix 00007 and then the serialized data; the
            // fixed five-byte offset on the receiving side relies on the value fitting in five
            // digits.
            this.MessageBytes = Encoding.ASCII.GetBytes(((int)this.Type).ToString("D5")).Concat(
                    Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(joData))).ToArray();

        }

        IPEndPoint _ippt_Point;
        public IPEndPoint Point { get { return _ippt_Point; } set { _ippt_Point = value; } }

        byte[] _a_MessageBytes;

        public byte[] MessageBytes { get { return _a_MessageBytes; } set { _a_MessageBytes = value; } }

        JObject _j_MessageJson;
        public JObject MessageJson
        {
            get { return _j_MessageJson; }
            set { _j_MessageJson = value; }
        }
        MCLANUdpMessageType _mclumtType;
        public MCLANUdpMessageType Type
        {
            get { return _mclumtType; }
            set { _mclumtType = value; }
        }

        JObject _j_Data;
        public JObject Data
        {
            get { return _j_Data; }
            set { _j_Data = value; }
        }
    }
}
