using System;
using System.Collections.Generic;

[SerializableAttribute]
[Message(bsa = "RpbErrorResp")]
sealed class ErrorResponse {

	[Field(1, bsi=true, bsg="errmsg", bsh=AttributeScope.Default)]
	internal byte[] qj;

	[Field(2, bsi=true, bsg="errcode", bsh=AttributeScope.Default)]
	internal uint qk;

}
[SerializableAttribute]
[Message(bsa = "RpbPingReq")]
sealed class PingRequest {
}
[SerializableAttribute]
[Message(bsa = "RpbPingResp")]
sealed class PingResponse {
}
[SerializableAttribute]
[Message(bsa = "RpbGetClientIdReq")]
sealed class ProtocolMessage3 {
}
[SerializableAttribute]
[Message(bsa = "RpbSetClientIdReq")]
sealed class ProtocolMessage5 {
}
[SerializableAttribute]
[Message(bsa = "RpbGetServerInfoReq")]
sealed class ProtocolMessage7 {
}
[SerializableAttribute]
[Message(bsa = "RpbGetServerInfoResp")]
sealed class ProtocolMessage8 {
}
[SerializableAttribute]
[Message(bsa = "RpbGetReq")]
sealed class ProtocolMessage9 {

	[Field(1, bsi=true, bsg="bucket", bsh=AttributeScope.Default)]
	internal byte[] Bucket;

	[Field(2, bsi=true, bsg="key", bsh=AttributeScope.Default)]
	internal byte[] Key;

	[Field(3, bsg="r", bsh=AttributeScope.Default)]
	internal uint R;

}
[SerializableAttribute]
[Message(bsa = "RpbGetResp")]
sealed class ProtocolMessage10 {

	[Field(1, bsg="content", bsh=AttributeScope.Default)]
	internal List<Content> Content;

}
[SerializableAttribute]
[Message(bsa = "RpbPutReq")]
sealed class ProtocolMessage11 {

	[Field(1, bsi=true, bsg="bucket", bsh=AttributeScope.Default)]
	internal byte[] Bucket;

	[Field(2, bsg="key", bsh=AttributeScope.Default)]
	internal byte[] Key;

	[Field(4, bsi=true, bsg="content", bsh=AttributeScope.Default)]
	internal Content Content;

	[Field(5, bsg="w", bsh=AttributeScope.Default)]
	internal uint W;

	[Field(6, bsg="dw", bsh=AttributeScope.Default)]
	internal uint DW;

}
[SerializableAttribute]
[Message(bsa = "RpbPutResp")]
sealed class ProtocolMessage12 {

	[Field(3, bsg="key", bsh=AttributeScope.Default)]
	internal byte[] Key;

}
[SerializableAttribute]
[Message(bsa = "RpbDelReq")]
sealed class ProtocolMessage13 {

	[Field(1, bsi=true, bsg="bucket", bsh=AttributeScope.Default)]
	internal byte[] Bucket;

	[Field(2, bsi=true, bsg="key", bsh=AttributeScope.Default)]
	internal byte[] Key;

	[Field(3, bsg="rw", bsh=AttributeScope.Default)]
	internal uint RW;

}
[SerializableAttribute]
[Message(bsa = "RpbDelResp")]
sealed class ProtocolMessage14 {
}
[SerializableAttribute]
[Message(bsa = "RpbListBucketsReq")]
sealed class ProtocolMessage15 {
}
[SerializableAttribute]
[Message(bsa = "RpbListBucketsResp")]
sealed class ProtocolMessage16 {

	[Field(1, bsg="buckets", bsh=AttributeScope.Default)]
	internal List<byte[]> Buckets;

}
[SerializableAttribute]
[Message(bsa = "RpbListKeysReq")]
sealed class ProtocolMessage17 {

	[Field(1, bsi=true, bsg="bucket", bsh=AttributeScope.Default)]
	internal byte[] Bucket;

}
[SerializableAttribute]
[Message(bsa = "RpbListKeysResp")]
sealed class ProtocolMessage18 {

	[Field(1, bsg="keys", bsh=AttributeScope.Default)]
	internal List<byte[]> Keys;

	[Field(2, bsg="done", bsh=AttributeScope.Default)]
	internal bool Done;

}
[SerializableAttribute]
[Message(bsa = "RpbGetBucketReq")]
sealed class ProtocolMessage19 {

	[Field(1, bsi=true, bsg="bucket", bsh=AttributeScope.Default)]
	internal byte[] Bucket;

}
[SerializableAttribute]
[Message(bsa = "RpbGetBucketResp")]
sealed class ProtocolMessage20 {

	[Field(1, bsi=true, bsg="props", bsh=AttributeScope.Default)]
	internal BucketProps Props;

}
[SerializableAttribute]
[Message(bsa = "RpbSetBucketReq")]
sealed class ProtocolMessage21 {

	[Field(1, bsi=true, bsg="bucket", bsh=AttributeScope.Default)]
	internal byte[] Bucket;

	[Field(2, bsi=true, bsg="props", bsh=AttributeScope.Default)]
	internal BucketProps Props;

}
[SerializableAttribute]
[Message(bsa = "RpbSetBucketResp")]
sealed class ProtocolMessage22 {
}
[SerializableAttribute]
[Message(bsa = "RpbMapRedReq")]
sealed class ProtocolMessage23 {

	[Field(1, bsi=true, bsg="request", bsh=AttributeScope.Default)]
	internal byte[] Request;

	[Field(2, bsi=true, bsg="content_type", bsh=AttributeScope.Default)]
	internal byte[] ContentType;

}
[SerializableAttribute]
[Message(bsa = "RpbMapRedResp")]
sealed class ProtocolMessage24 {

	[Field(1, bsg="phase", bsh=AttributeScope.Default)]
	internal uint Phase;

	[Field(2, bsg="response", bsh=AttributeScope.Default)]
	internal byte[] Response;

	[Field(3, bsg="done", bsh=AttributeScope.Default)]
	internal bool Done;

}
[SerializableAttribute]
[Message(bsa = "RpbIndexReq")]
sealed class ProtocolMessage25 {

	[Field(1, bsi=true, bsg="bucket", bsh=AttributeScope.Default)]
	internal byte[] Bucket;

	[Field(2, bsi=true, bsg="index", bsh=AttributeScope.Default)]
	internal byte[] Index;

	[Field(3, bsi=true, bsg="qtype", bsh=AttributeScope.Default)]
	internal uint QType;

	[Field(4, bsg="key", bsh=AttributeScope.Default)]
	internal byte[] Key;

	[Field(5, bsg="range_min", bsh=AttributeScope.Default)]
	internal byte[] RangeMin;

	[Field(6, bsg="range_max", bsh=AttributeScope.Default)]
	internal byte[] RangeMax;

}
[SerializableAttribute]
[Message(bsa = "RpbIndexResp")]
sealed class ProtocolMessage26 {

	[Field(1, bsg="keys", bsh=AttributeScope.Default)]
	internal List<byte[]> Keys;

}
[SerializableAttribute]
[Message(bsa = "RpbContent")]
sealed class Content {

	[Field(1, bsi=true, bsg="value", bsh=AttributeScope.Default)]
	internal byte[] Value;

	[Field(2, bsg="content_type", bsh=AttributeScope.Default)]
	internal byte[] ContentType;

	[Field(10, bsg="indexes", bsh=AttributeScope.Default)]
	internal List<Pair> Indexes;

}
[SerializableAttribute]
[Message(bsa = "RpbPair")]
sealed class Pair {

	[Field(1, bsi=true, bsg="key", bsh=AttributeScope.Default)]
	internal byte[] Key;

	[Field(2, bsg="value", bsh=AttributeScope.Default)]
	internal byte[] Value;

}
[SerializableAttribute]
[Message(bsa = "RpbBucketProps")]
sealed class BucketProps {

	[Field(1, bsg="n_val", bsh=AttributeScope.Default)]
	internal uint NVal;

	[Field(2, bsg="allow_mult", bsh=AttributeScope.Default)]
	internal bool AllowMult;

}
