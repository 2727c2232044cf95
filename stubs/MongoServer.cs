// Stand-in for a MongoDB server, which can't be installed here: run as `Stubs.exe PORT`, it speaks MongoDB's wire
// protocol on 127.0.0.1, keeps its documents in memory, and answers only the commands the driver sends for
// the plug-in's own calls (handshake, find, insert, update, delete, findAndModify).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;

public static class MongoServer
{
    static readonly Dictionary<string, List<BsonDocument>> Collections = new();
    static int connections;

    public static void Main(string[] args)
    {
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine($"MongoDB stand-in listening on 127.0.0.1:{args[0]}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Serve(TcpClient client)
    {
        int connectionId = Interlocked.Increment(ref connections);
        using var stream = client.GetStream();
        var reader = new BinaryReader(stream);
        try
        {
            while (true)
            {
                int length = reader.ReadInt32(), requestId = reader.ReadInt32();
                reader.ReadInt32();
                int opCode = reader.ReadInt32();
                var body = new BinaryReader(new MemoryStream(reader.ReadBytes(length - 16)));
                if (opCode == 2004) // OP_QUERY: only the first handshake comes this way
                {
                    body.ReadInt32();
                    ReadCString(body);
                    body.ReadInt64();
                    var reply = Run(ReadDocument(body), connectionId);
                    Send(stream, requestId, 1, w => { w.Write(0); w.Write(0L); w.Write(0); w.Write(1); w.Write(reply.ToBson()); });
                }
                else if (opCode == 2013) // OP_MSG
                {
                    uint flags = body.ReadUInt32();
                    BsonDocument command = null;
                    while (body.BaseStream.Length - body.BaseStream.Position > ((flags & 1) != 0 ? 4 : 0))
                    {
                        if (body.ReadByte() == 0) { command = ReadDocument(body); continue; }
                        long end = body.BaseStream.Position + body.ReadInt32();
                        var documents = new BsonArray();
                        var identifier = ReadCString(body);
                        while (body.BaseStream.Position < end) documents.Add(ReadDocument(body));
                        command[identifier] = documents;
                    }
                    var reply = Run(command, connectionId);
                    if ((flags & 2) == 0) Send(stream, requestId, 2013, w => { w.Write(0); w.Write((byte)0); w.Write(reply.ToBson()); });
                }
            }
        }
        catch (EndOfStreamException) { }
        catch (IOException) { }
    }

    static string ReadCString(BinaryReader reader)
    {
        var bytes = new List<byte>();
        for (byte b; (b = reader.ReadByte()) != 0;) bytes.Add(b);
        return Encoding.UTF8.GetString(bytes.ToArray());
    }

    static BsonDocument ReadDocument(BinaryReader reader)
    {
        int size = reader.ReadInt32();
        reader.BaseStream.Position -= 4;
        return BsonSerializer.Deserialize<BsonDocument>(reader.ReadBytes(size));
    }

    static void Send(Stream stream, int responseTo, int opCode, Action<BinaryWriter> writeBody)
    {
        var body = new MemoryStream();
        writeBody(new BinaryWriter(body));
        var message = new BinaryWriter(new MemoryStream());
        message.Write(16 + (int)body.Length); message.Write(0); message.Write(responseTo); message.Write(opCode);
        message.Write(body.ToArray());
        var bytes = ((MemoryStream)message.BaseStream).ToArray();
        stream.Write(bytes, 0, bytes.Length);
    }

    public static BsonDocument Run(BsonDocument command, int connectionId)
    {
        var name = command.GetElement(0).Name;
        var ns = command.GetValue("$db", "admin") + "." + command[0];
        lock (Collections)
        {
            if (!Collections.TryGetValue(ns, out var docs)) Collections[ns] = docs = new List<BsonDocument>();
            switch (name)
            {
                case "isMaster": case "ismaster": case "hello":
                    return new BsonDocument
                    {
                        { "ismaster", true }, { "isWritablePrimary", true }, { "helloOk", true },
                        { "maxBsonObjectSize", 16 * 1024 * 1024 }, { "maxMessageSizeBytes", 48000000 }, { "maxWriteBatchSize", 100000 },
                        { "localTime", DateTime.UtcNow }, { "minWireVersion", 0 }, { "maxWireVersion", 17 },
                        { "connectionId", connectionId }, { "readOnly", false }, { "ok", 1 }
                    };
                case "ping": case "endSessions":
                    return new BsonDocument("ok", 1);
                case "buildInfo": case "buildinfo":
                    return new BsonDocument { { "version", "6.0.0" }, { "versionArray", new BsonArray { 6, 0, 0, 0 } }, { "ok", 1 } };
                case "find":
                    var found = docs.Where(d => Matches(d, command.GetValue("filter", new BsonDocument()).AsBsonDocument));
                    if (command.GetValue("limit", 0).ToInt32() is int limit && limit > 0) found = found.Take(limit);
                    return new BsonDocument { { "cursor", new BsonDocument { { "firstBatch", new BsonArray(found) }, { "id", 0L }, { "ns", ns } } }, { "ok", 1 } };
                case "insert":
                    var writeErrors = new BsonArray();
                    var toInsert = command["documents"].AsBsonArray;
                    int n = 0;
                    for (int i = 0; i < toInsert.Count; i++)
                    {
                        var doc = toInsert[i].AsBsonDocument;
                        if (!doc.Contains("_id")) doc.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
                        if (docs.Any(d => d["_id"].Equals(doc["_id"])))
                        {
                            writeErrors.Add(new BsonDocument { { "index", i }, { "code", 11000 }, { "errmsg", $"E11000 duplicate key error collection: {ns} index: _id_ dup key: {{ _id: {doc["_id"].ToJson()} }}" } });
                            if (command.GetValue("ordered", true).ToBoolean()) break; // an ordered insert stops at its first error
                        }
                        else { docs.Add(doc); n++; }
                    }
                    var inserted = new BsonDocument { { "n", n }, { "ok", 1 } };
                    if (writeErrors.Count > 0) inserted["writeErrors"] = writeErrors;
                    return inserted;
                case "update":
                    int matched = 0, modified = 0;
                    foreach (var update in command["updates"].AsBsonArray.Select(u => u.AsBsonDocument))
                        foreach (var doc in docs.Where(d => Matches(d, update["q"].AsBsonDocument)).Take(update.GetValue("multi", false).ToBoolean() ? int.MaxValue : 1).ToList())
                        {
                            matched++;
                            var before = doc.DeepClone();
                            var u = update["u"].AsBsonDocument;
                            if (u.Names.Any(n => n.StartsWith("$")))
                                foreach (var element in u.GetValue("$set", new BsonDocument()).AsBsonDocument) doc[element.Name] = element.Value;
                            else
                            {
                                var id = doc["_id"];
                                doc.Clear();
                                doc.Add("_id", id).AddRange(u.Where(e => e.Name != "_id"));
                            }
                            if (!doc.Equals(before)) modified++;
                        }
                    return new BsonDocument { { "n", matched }, { "nModified", modified }, { "ok", 1 } };
                case "delete":
                    int deleted = 0;
                    foreach (var delete in command["deletes"].AsBsonArray.Select(d => d.AsBsonDocument))
                        foreach (var doc in docs.Where(d => Matches(d, delete["q"].AsBsonDocument)).Take(delete.GetValue("limit", 0).ToInt32() == 1 ? 1 : int.MaxValue).ToList())
                            deleted += docs.Remove(doc) ? 1 : 0;
                    return new BsonDocument { { "n", deleted }, { "ok", 1 } };
                case "findAndModify": case "findandmodify":
                    if (command.GetValue("remove", false).ToBoolean())
                    {
                        var removed = docs.FirstOrDefault(d => Matches(d, command.GetValue("query", new BsonDocument()).AsBsonDocument));
                        if (removed != null) docs.Remove(removed);
                        return new BsonDocument { { "lastErrorObject", new BsonDocument("n", removed == null ? 0 : 1) }, { "value", (BsonValue)removed ?? BsonNull.Value }, { "ok", 1 } };
                    }
                    break;
            }
            return new BsonDocument { { "ok", 0 }, { "errmsg", $"no such command: '{name}'" }, { "code", 59 }, { "codeName", "CommandNotFound" } };
        }
    }

    /// <summary>Field equality (a missing field equals null), $eq and $and.</summary>
    static bool Matches(BsonDocument doc, BsonDocument filter) => filter.All(element =>
        element.Name == "$and"
            ? element.Value.AsBsonArray.All(f => Matches(doc, f.AsBsonDocument))
            : doc.GetValue(element.Name, BsonNull.Value).CompareTo(element.Value is BsonDocument op && op.Contains("$eq") ? op["$eq"] : element.Value) == 0);
}
