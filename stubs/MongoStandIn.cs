// Stand-in for a MongoDB server, which can't be had here. It speaks enough of the wire protocol for
// MongoDB.Driver 3.14: the handshake in its legacy (OP_QUERY) and OP_MSG forms, insert, find
// answering a single batch, and a plain ok for the other commands the driver sends (ping,
// endSessions, ...). It keeps the documents, per database and collection, for its lifetime.
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Stubs
{
    public sealed class MongoStandIn : IDisposable
    {
        private const int OpReply = 1;
        private const int OpQuery = 2004;
        private const int OpMsg = 2013;
        private const uint MoreToCome = 2;

        private readonly TcpListener _listener;
        private readonly Dictionary<string, List<BsonDocument>> _collections = new Dictionary<string, List<BsonDocument>>();
        private int _connectionId;
        private int _requestId;

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>
        /// Listens on 127.0.0.1; port 0 takes a free port, which Port tells.
        /// </summary>
        public MongoStandIn(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            _ = _acceptAsync();
        }

        public void Dispose()
        {
            _listener.Stop();
        }

        private async Task _acceptAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                int connectionId = Interlocked.Increment(ref _connectionId);
                _ = Task.Run(() => _serveAsync(client, connectionId));
            }
        }

        private async Task _serveAsync(TcpClient client, int connectionId)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte[] header;
                    while ((header = await _readAsync(stream, 16)) != null)
                    {
                        int requestId = BitConverter.ToInt32(header, 4);
                        int opCode = BitConverter.ToInt32(header, 12);
                        byte[] message = await _readAsync(stream, BitConverter.ToInt32(header, 0) - 16);

                        if (opCode == OpQuery)
                        {
                            // flags, full collection name ("admin.$cmd"), skip, limit, then the command.
                            int nameEnd = Array.IndexOf(message, (byte)0, 4);
                            string database = Encoding.UTF8.GetString(message, 4, nameEnd - 4).Split('.')[0];
                            BsonDocument reply = _run(_readDocument(message, nameEnd + 9), database, connectionId);
                            // No flags, no cursor, starting from 0, one document.
                            var fields = new byte[20];
                            BitConverter.GetBytes(1).CopyTo(fields, 16);
                            await _writeAsync(stream, OpReply, requestId, fields, reply.ToBson());
                        }
                        else if (opCode == OpMsg)
                        {
                            uint flags = BitConverter.ToUInt32(message, 0);
                            BsonDocument command = _readSections(message);
                            BsonDocument reply = _run(command, command.GetValue("$db", "admin").AsString, connectionId);
                            if ((flags & MoreToCome) == 0)
                            {
                                // No flags, then the body section (kind 0).
                                await _writeAsync(stream, OpMsg, requestId, new byte[5], reply.ToBson());
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// The body section (kind 0) is the command; each document sequence (kind 1) joins it as
        /// an array under its identifier, as "documents" of an insert.
        /// </summary>
        private static BsonDocument _readSections(byte[] message)
        {
            BsonDocument command = null;
            var sequences = new List<(string, BsonArray)>();
            int position = 4;
            while (position < message.Length)
            {
                byte kind = message[position++];
                int size = BitConverter.ToInt32(message, position);
                if (kind == 0)
                {
                    command = _readDocument(message, position);
                }
                else
                {
                    int end = position + size;
                    int nameEnd = Array.IndexOf(message, (byte)0, position + 4);
                    string identifier = Encoding.UTF8.GetString(message, position + 4, nameEnd - position - 4);
                    var documents = new BsonArray();
                    for (int start = nameEnd + 1; start < end; start += BitConverter.ToInt32(message, start))
                    {
                        documents.Add(_readDocument(message, start));
                    }
                    sequences.Add((identifier, documents));
                }
                position += size;
            }
            foreach (var (identifier, documents) in sequences)
            {
                command[identifier] = documents;
            }
            return command;
        }

        /// <summary>
        /// Commands other than hello, isMaster, insert and find get a bare ok here without any
        /// action, unlike a MongoDB server, which carries out delete, update and the rest and
        /// answers an unknown command with an error.
        /// </summary>
        private BsonDocument _run(BsonDocument command, string database, int connectionId)
        {
            string name = command.GetElement(0).Name;
            switch (name.ToLowerInvariant())
            {
                case "hello":
                case "ismaster":
                    return new BsonDocument
                    {
                        { "ismaster", true },
                        { "isWritablePrimary", true },
                        { "helloOk", true },
                        { "maxBsonObjectSize", 16 * 1024 * 1024 },
                        { "maxMessageSizeBytes", 48000000 },
                        { "maxWriteBatchSize", 100000 },
                        { "localTime", DateTime.UtcNow },
                        { "logicalSessionTimeoutMinutes", 30 },
                        { "connectionId", connectionId },
                        { "minWireVersion", 0 },
                        { "maxWireVersion", 21 },
                        { "readOnly", false },
                        { "ok", 1.0 }
                    };

                // No _id index is kept here, so a duplicate _id is stored again, where a MongoDB
                // server rejects it with a duplicate key error.
                case "insert":
                    BsonArray documents = command["documents"].AsBsonArray;
                    lock (_collections)
                    {
                        _collection(database, command[name].AsString).AddRange(documents.Select(x => x.AsBsonDocument));
                    }
                    return new BsonDocument { { "n", documents.Count }, { "ok", 1.0 } };

                // Sort, skip and projection are ignored here, and every match goes into the first
                // batch with cursor id 0. A MongoDB server applies those options and splits large
                // results into batches behind a cursor.
                case "find":
                    string collectionName = command[name].AsString;
                    BsonDocument filter = command.GetValue("filter", new BsonDocument()).AsBsonDocument;
                    int limit = command.GetValue("limit", 0).ToInt32();
                    List<BsonDocument> found;
                    lock (_collections)
                    {
                        found = _collection(database, collectionName).Where(x => _matches(x, filter)).ToList();
                    }
                    return new BsonDocument
                    {
                        { "cursor", new BsonDocument
                            {
                                { "firstBatch", new BsonArray(limit > 0 ? found.Take(limit) : found) },
                                { "id", 0L },
                                { "ns", database + "." + collectionName }
                            }
                        },
                        { "ok", 1.0 }
                    };

                default:
                    return new BsonDocument { { "ok", 1.0 } };
            }
        }

        /// <summary>
        /// A filter of plain values: each field, a dotted path into embedded documents, equals its
        /// value.
        /// </summary>
        private static bool _matches(BsonDocument document, BsonDocument filter)
        {
            return filter.All(element =>
            {
                BsonValue value = document;
                foreach (string part in element.Name.Split('.'))
                {
                    if (!value.IsBsonDocument || !value.AsBsonDocument.TryGetValue(part, out value))
                    {
                        return false;
                    }
                }
                return value.Equals(element.Value);
            });
        }

        private List<BsonDocument> _collection(string database, string collection)
        {
            string key = database + "." + collection;
            if (!_collections.TryGetValue(key, out List<BsonDocument> documents))
            {
                _collections[key] = documents = new List<BsonDocument>();
            }
            return documents;
        }

        private static BsonDocument _readDocument(byte[] message, int start)
        {
            return BsonSerializer.Deserialize<BsonDocument>(new ReadOnlySpan<byte>(message, start, BitConverter.ToInt32(message, start)).ToArray());
        }

        /// <summary>
        /// Writes the header answering requestId, then the fixed fields of the opcode and the reply.
        /// </summary>
        private async Task _writeAsync(NetworkStream stream, int opCode, int responseTo, byte[] fields, byte[] reply)
        {
            var output = new MemoryStream();
            output.Write(BitConverter.GetBytes(16 + fields.Length + reply.Length));
            output.Write(BitConverter.GetBytes(Interlocked.Increment(ref _requestId)));
            output.Write(BitConverter.GetBytes(responseTo));
            output.Write(BitConverter.GetBytes(opCode));
            output.Write(fields);
            output.Write(reply);
            await stream.WriteAsync(output.ToArray());
        }

        /// <summary>
        /// Null when the peer closed the connection.
        /// </summary>
        private static async Task<byte[]> _readAsync(NetworkStream stream, int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = await stream.ReadAsync(buffer.AsMemory(read, count - read));
                if (n == 0)
                {
                    return null;
                }
                read += n;
            }
            return buffer;
        }
    }
}
