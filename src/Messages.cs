/*
 * Data classes, one per protocol message, read and written by Serializer through reflection. The
 * Message attribute's bsa holds the wire name. Each Field gives the field number, bsi and the wire
 * field name in bsg. Serializer picks the codec from the field's type: uint, short, bool, a List
 * for a repeated field, and anything else, a byte array or a nested message class, as
 * length-delimited. Classes with no fields encode to an empty body.
 */
using System;
using System.Collections.Generic;

[Serializable]
[Message(bsa = "RpbErrorResp")]
sealed class ErrorResponse {

	/// <summary>
	/// The error text as raw bytes; ErrorFormatter.azh turns it into a string.
	/// </summary>
	[Field(1, bsi=true, bsg="errmsg", bsh=AttributeScope.Default)]
	internal byte[] qj;

	[Field(2, bsi=true, bsg="errcode", bsh=AttributeScope.Default)]
	internal uint qk;

}
[Serializable]
[Message(bsa = "RpbPingReq")]
sealed class PingRequest {
}
[Serializable]
[Message(bsa = "RpbPingResp")]
sealed class PingResponse {
}
[Serializable]
[Message(bsa = "RpbGetClientIdReq")]
sealed class GetClientIdRequest {
}
[Serializable]
[Message(bsa = "RpbSetClientIdReq")]
sealed class SetClientIdRequest {
}
[Serializable]
[Message(bsa = "RpbGetServerInfoReq")]
sealed class GetServerInfoRequest {
}
[Serializable]
[Message(bsa = "RpbGetServerInfoResp")]
sealed class GetServerInfoResponse {
}
[Serializable]
[Message(bsa = "RpbGetReq")]
sealed class GetObjectRequest {

	/// <summary>
	/// Bucket names, keys and values travel as byte arrays, never as strings. The caller chooses
	/// the encoding.
	/// </summary>
	[Field(1, bsi=true, bsg="bucket", bsh=AttributeScope.Default)]
	internal byte[] Bucket;

	[Field(2, bsi=true, bsg="key", bsh=AttributeScope.Default)]
	internal byte[] Key;

	[Field(3, bsg="r", bsh=AttributeScope.Default)]
	internal uint R;

}
[Serializable]
[Message(bsa = "RpbGetResp")]
sealed class GetObjectResponse {

	/// <summary>
	/// Each occurrence on the wire is decoded into a Content and appended. If a reply has no
	/// content occurrences, the field stays null rather than an empty list, because ListCodec
	/// creates the list only when the first item arrives.
	/// </summary>
	[Field(1, bsg="content", bsh=AttributeScope.Default)]
	internal List<Content> Content;

}
[Serializable]
[Message(bsa = "RpbPutReq")]
sealed class PutRequest {

	[Field(1, bsi=true, bsg="bucket", bsh=AttributeScope.Default)]
	internal byte[] Bucket;

	/// <summary>
	/// Not required. A null Key is left off the wire by BytesCodec, since its null check comes
	/// before anything is written.
	/// </summary>
	[Field(2, bsg="key", bsh=AttributeScope.Default)]
	internal byte[] Key;

	/// <summary>
	/// A nested message. It is serialized into its own byte array first and then written with a
	/// length prefix.
	/// </summary>
	[Field(4, bsi=true, bsg="content", bsh=AttributeScope.Default)]
	internal Content Content;

	[Field(5, bsg="w", bsh=AttributeScope.Default)]
	internal uint W;

	[Field(6, bsg="dw", bsh=AttributeScope.Default)]
	internal uint DW;

}
[Serializable]
[Message(bsa = "RpbPutResp")]
sealed class PutResponse {

	/// <summary>
	/// Field numbers need not start at 1. Serializer.Read matches fields by number and wire type,
	/// so field 3 alone is enough.
	/// </summary>
	[Field(3, bsg="key", bsh=AttributeScope.Default)]
	internal byte[] Key;

}
[Serializable]
[Message(bsa = "RpbDelReq")]
sealed class DeleteRequest {

	[Field(1, bsi=true, bsg="bucket", bsh=AttributeScope.Default)]
	internal byte[] Bucket;

	[Field(2, bsi=true, bsg="key", bsh=AttributeScope.Default)]
	internal byte[] Key;

	[Field(3, bsg="rw", bsh=AttributeScope.Default)]
	internal uint RW;

}
[Serializable]
[Message(bsa = "RpbDelResp")]
sealed class DeleteResponse {
}
[Serializable]
[Message(bsa = "RpbListBucketsReq")]
sealed class ListBucketsRequest {
}
[Serializable]
[Message(bsa = "RpbListBucketsResp")]
sealed class ListBucketsResponse {

	[Field(1, bsg="buckets", bsh=AttributeScope.Default)]
	internal List<byte[]> Buckets;

}
[Serializable]
[Message(bsa = "RpbListKeysReq")]
sealed class ListKeysRequest {

	[Field(1, bsi=true, bsg="bucket", bsh=AttributeScope.Default)]
	internal byte[] Bucket;

}
[Serializable]
[Message(bsa = "RpbListKeysResp")]
sealed class ListKeysResponse {

	[Field(1, bsg="keys", bsh=AttributeScope.Default)]
	internal List<byte[]> Keys;

	/// <summary>
	/// Not required, so BooleanCodec does not write false. A reply without a done field decodes as
	/// false.
	/// </summary>
	[Field(2, bsg="done", bsh=AttributeScope.Default)]
	internal bool Done;

}
[Serializable]
[Message(bsa = "RpbGetBucketReq")]
sealed class GetBucketRequest {

	[Field(1, bsi=true, bsg="bucket", bsh=AttributeScope.Default)]
	internal byte[] Bucket;

}
[Serializable]
[Message(bsa = "RpbGetBucketResp")]
sealed class GetBucketResponse {

	[Field(1, bsi=true, bsg="props", bsh=AttributeScope.Default)]
	internal BucketProps Props;

}
[Serializable]
[Message(bsa = "RpbSetBucketReq")]
sealed class SetBucketRequest {

	[Field(1, bsi=true, bsg="bucket", bsh=AttributeScope.Default)]
	internal byte[] Bucket;

	[Field(2, bsi=true, bsg="props", bsh=AttributeScope.Default)]
	internal BucketProps Props;

}
[Serializable]
[Message(bsa = "RpbSetBucketResp")]
sealed class SetBucketResponse {
}
[Serializable]
[Message(bsa = "RpbMapRedReq")]
sealed class MapRedRequest {

	/// <summary>
	/// The job description is sent as opaque bytes, in whatever encoding ContentType names.
	/// </summary>
	[Field(1, bsi=true, bsg="request", bsh=AttributeScope.Default)]
	internal byte[] Request;

	[Field(2, bsi=true, bsg="content_type", bsh=AttributeScope.Default)]
	internal byte[] ContentType;

}
[Serializable]
[Message(bsa = "RpbMapRedResp")]
sealed class MapRedResponse {

	[Field(1, bsg="phase", bsh=AttributeScope.Default)]
	internal uint Phase;

	[Field(2, bsg="response", bsh=AttributeScope.Default)]
	internal byte[] Response;

	/// <summary>
	/// As with ListKeysResponse, false is never written, so only a message with done set carries
	/// the field.
	/// </summary>
	[Field(3, bsg="done", bsh=AttributeScope.Default)]
	internal bool Done;

}
[Serializable]
[Message(bsa = "RpbIndexReq")]
sealed class IndexRequest {

	[Field(1, bsi=true, bsg="bucket", bsh=AttributeScope.Default)]
	internal byte[] Bucket;

	[Field(2, bsi=true, bsg="index", bsh=AttributeScope.Default)]
	internal byte[] Index;

	[Field(3, bsi=true, bsg="qtype", bsh=AttributeScope.Default)]
	internal uint QType;

	/// <summary>
	/// Key, RangeMin and RangeMax are optional byte arrays. Any that is left null is not written.
	/// </summary>
	[Field(4, bsg="key", bsh=AttributeScope.Default)]
	internal byte[] Key;

	[Field(5, bsg="range_min", bsh=AttributeScope.Default)]
	internal byte[] RangeMin;

	[Field(6, bsg="range_max", bsh=AttributeScope.Default)]
	internal byte[] RangeMax;

}
[Serializable]
[Message(bsa = "RpbIndexResp")]
sealed class IndexResponse {

	[Field(1, bsg="keys", bsh=AttributeScope.Default)]
	internal List<byte[]> Keys;

}
[Serializable]
[Message(bsa = "RpbContent")]
sealed class Content {

	[Field(1, bsi=true, bsg="value", bsh=AttributeScope.Default)]
	internal byte[] Value;

	[Field(2, bsg="content_type", bsh=AttributeScope.Default)]
	internal byte[] ContentType;

	/// <summary>
	/// Field 10 with wire type 2 gives tag 10&lt;&lt;3|2 = 82. That is below 0x80, so the tag still
	/// takes one byte.
	/// </summary>
	[Field(10, bsg="indexes", bsh=AttributeScope.Default)]
	internal List<Pair> Indexes;

}
[Serializable]
[Message(bsa = "RpbPair")]
sealed class Pair {

	[Field(1, bsi=true, bsg="key", bsh=AttributeScope.Default)]
	internal byte[] Key;

	[Field(2, bsg="value", bsh=AttributeScope.Default)]
	internal byte[] Value;

}
[Serializable]
[Message(bsa = "RpbBucketProps")]
sealed class BucketProps {

	[Field(1, bsg="n_val", bsh=AttributeScope.Default)]
	internal uint NVal;

	/// <summary>
	/// Not required, so a false AllowMult is omitted when written.
	/// </summary>
	[Field(2, bsg="allow_mult", bsh=AttributeScope.Default)]
	internal bool AllowMult;

}
