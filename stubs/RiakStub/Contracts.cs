// Stand-in for a Riak node: the protocol-buffers messages it reads and writes, as protobuf-net
// contracts. Names and values travel as UTF-8 strings, which protobuf encodes like bytes.
using ProtoBuf;

namespace RiakStub;

[ProtoContract] public class RpbErrorResp { [ProtoMember(1, IsRequired = true)] public string errmsg; [ProtoMember(2, IsRequired = true)] public uint errcode; }
[ProtoContract] public class RpbPair { [ProtoMember(1)] public string key; [ProtoMember(2)] public string value; }
[ProtoContract] public class RpbContent { [ProtoMember(1)] public byte[] value; [ProtoMember(2)] public string content_type; [ProtoMember(10)] public List<RpbPair> indexes = new(); }
[ProtoContract] public class RpbBucketProps { [ProtoMember(1)] public uint n_val; [ProtoMember(2)] public bool allow_mult; }
/// <summary>Serves RpbGetReq, RpbDelReq, RpbListKeysReq and RpbGetBucketReq, whose fields start alike.</summary>
[ProtoContract] public class RpbKeyReq { [ProtoMember(1)] public string bucket; [ProtoMember(2)] public string key; }
[ProtoContract] public class RpbGetResp { [ProtoMember(1)] public List<RpbContent> content = new(); }
/// <summary>
/// Riak's RpbPutReq also carries fields such as vclock, w and dw. protobuf-net skips fields with no
/// member on read, so this stub drops the quorums the library sends.
/// </summary>
[ProtoContract] public class RpbPutReq { [ProtoMember(1)] public string bucket; [ProtoMember(2)] public string key; [ProtoMember(4)] public RpbContent content; }
[ProtoContract] public class RpbPutResp { [ProtoMember(3)] public string key; }
[ProtoContract] public class RpbKeysResp { [ProtoMember(1)] public List<string> keys = new(); [ProtoMember(2)] public bool done; }
[ProtoContract] public class RpbGetBucketResp { [ProtoMember(1)] public RpbBucketProps props; }
[ProtoContract] public class RpbSetBucketReq { [ProtoMember(1)] public string bucket; [ProtoMember(2)] public RpbBucketProps props; }
[ProtoContract] public class RpbMapRedReq { [ProtoMember(1)] public string request; [ProtoMember(2)] public string content_type; }
[ProtoContract] public class RpbMapRedResp { [ProtoMember(1)] public uint phase; [ProtoMember(2)] public string response; [ProtoMember(3)] public bool done; }
[ProtoContract] public class RpbIndexReq { [ProtoMember(1)] public string bucket; [ProtoMember(2)] public string index; [ProtoMember(3)] public uint qtype; [ProtoMember(4)] public string key; [ProtoMember(5)] public string range_min; [ProtoMember(6)] public string range_max; }
