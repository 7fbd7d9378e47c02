/// <summary>
/// Codecs for a map, a packed collection and a Guid group, each built on SerializerBase like the
/// codecs in Protocol.cs. DictionaryCodec hands every element to an item codec and adds decoded
/// elements to the collection through a delegate bound in Initialize, so Initialize must run before
/// any read or write. GuidCodec writes a start-group tag, then the Guid's body, then an end-group
/// tag it works out once in OnInitialized.
/// </summary>
sealed class MapCodec<T0> : MapCodecBase<T0> where T0 : IMessage, new() {

	[global::System.Runtime.CompilerServices.SpecialName]
	public override string TypeKeyword(){ return "map"; }
}
sealed class DictionaryCodec<T0, T1, T2>
     : SerializerBase<T0, T1>,
       ICollectionCodec<T1> where T1 : System.Collections.Generic.IEnumerable<T2>
	{
	/// <summary>
	/// Both fields stay null until Initialize runs.
	/// </summary>
	private SerializerBase<T2, T2> itemCodec;
	private AddDelegate<T1, T2> addItem;

	public override System.Collections.Generic.IEnumerable<MemberDescriptor<T0>> EnumerateItems(){
            foreach (var __item in itemCodec.EnumerateItems()) {
                var x = __item.pk();
                yield return kv<KeyValueEntry<T0, T1, T2>>(x);
            }
            var __res = itemCodec.pk();
            yield return kv<KeyValueEntry<T0, T1, T2>>(__res);
        }
	/// <summary>
	/// The item codec and the add method are resolved before base.Initialize runs.
	/// </summary>
	protected override void Initialize(int fieldNumber, ref AttributeScope scope) {
                itemCodec = ReflectionHelper.amj<T2>(fieldNumber, ref scope);
		System.Reflection.MethodInfo __method = ReflectionHelper.amo(typeof(T1), typeof(T2));
		addItem = (AddDelegate<T1, T2>)System.Delegate.CreateDelegate(typeof(AddDelegate<T1, T2>), null, __method);
		ReflectionHelper.amq(itemCodec.WireType());
		base.Initialize(fieldNumber, ref scope);
	}
	protected override void OnInitialized() {
		base.OnInitialized();
		// Called after base.OnInitialized, so the base set-up is done before the item codec is
		// changed.
		itemCodec.pq(true);
	}
	[global::System.Runtime.CompilerServices.SpecialName]
	public override WireType WireType(){ return global::WireType.String; }
	[global::System.Runtime.CompilerServices.SpecialName]
	public override string ProtoTypeName(){ return itemCodec.ProtoTypeName(); }
	[global::System.Runtime.CompilerServices.SpecialName]
	public override bool IsPacked(){ return true; }
	/// <summary>
	/// A null collection writes nothing. Otherwise it writes one tag for the whole collection,
	/// followed by the body built by stream.akd.
	/// </summary>
	public override int ComputeSize(T0 target, ProtoStream stream) {
                var __val = kw(target);
		if (null == __val) return 0;
		int __size = ps(stream) + stream.akd<T1>(__val, 0, this);
		return __size;
	}
	/// <summary>
	/// Adds up the item codec's sizes with no tag for each item, which matches the packed form.
	/// </summary>
	int ICollectionCodec<T1>.ComputeSize(T1 collection, ProtoStream stream) {
		int __size = 0;
		foreach (var __x in collection) __size += itemCodec.ComputeSize(__x, stream);
		return __size;
	}
	public override T1 Read(T0 target, ProtoStream stream) { return ReadCollection(target, stream, false); }
	public override void Write(T0 target, ProtoStream stream) { ReadCollection(target, stream, true); }
	/// <summary>
	/// When the field is null, a new collection is created. It is stored back on the target only
	/// when called from Write with assign set to true. Items are read while ahz() is below aia(),
	/// between the aiw call and the aib call that gets its token.
	/// </summary>
	private T1 ReadCollection(T0 target, ProtoStream stream, bool assign) {
                var __val = kw(target);
		var created = null == __val;
		if (created) __val = ObjectFactory<T1>.ln();
		var token = stream.aiw();
		while (stream.ahz() < stream.aia()) addItem(__val, itemCodec.Read(default(T2), stream));
		stream.aib(token);
		if (created && assign) kx(target, __val);
		return __val;
	}
}
sealed class GuidCodec<T0> : SerializerBase<T0, System.Guid> {
	/// <summary>
	/// Worked out once from pr() and EndGroup, and written after the Guid body so a reader can find
	/// where the group ends.
	/// </summary>
	private uint endGroupTag;

	[global::System.Runtime.CompilerServices.SpecialName]
	public override string ProtoTypeName(){ return "bcl.Guid"; }
	[global::System.Runtime.CompilerServices.SpecialName]
	public override WireType WireType(){ return global::WireType.StartGroup; }
	protected override void OnInitialized() {
		base.OnInitialized();
		endGroupTag = Serializer.awa(pr(), global::WireType.EndGroup);
	}
	public override int ComputeSize(T0 target, ProtoStream stream) {
                var value = kw(target);
		// A Guid field that is not required and equals Guid.Empty, the default, writes nothing.
		if (pn() && value == ky()) return 0;
		int __size = ps(stream) + GuidHelper.yk(value, stream, false) + stream.akg(endGroupTag);
		return __size;
	}
	public override System.Guid Read(T0 target, ProtoStream stream) { stream.ail(pr()); return GuidHelper.yj(stream); }
}
