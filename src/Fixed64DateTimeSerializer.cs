/*
 * Stores a DateTime as a signed 64-bit count of ticks measured from EpochHelper.Epoch, written
 * with the Fixed64 wire type. GetValueSize and ReadValue apply the same epoch offset in opposite
 * directions. GetDescriptors lazily yields two member descriptors through the nested enumerator:
 * the default-scope one first, then the group-scope one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

sealed class Fixed64DateTimeSerializer<T0> : SerializerBase<T0, System.DateTime>
{
    public Fixed64DateTimeSerializer()
    {
    }
    [SpecialName]
    public override string GetDataTypeName()
    {
        return "sfixed64";
    }
    [SpecialName]
    public override WireType GetWireType()
    {
        return WireType.Fixed64;
    }
    public override IEnumerable<MemberDescriptor<T0>> GetDescriptors()
    {
        // State -2 marks an enumerable that has not handed out an enumerator yet; MoveNext starts
        // only once GetEnumerator moves it to 0.
        return new Fixed64DateTimeSerializer<T0>.FieldEnumerator(-2) { Owner = this };
    }
    public override int GetValueSize(T0 instance, ProtoStream stream)
    {
        System.DateTime value = GetValue(instance);
        // A value equal to the default costs nothing when defaults are skipped, so it takes no
        // space in the output.
        if (SkipsDefault() && value == GetDefaultValue())
        {
            return 0;
        }
        // The tick count is the offset from the epoch, so a value one second after the epoch gives
        // 10,000,000 ticks, and a value before the epoch gives a negative count.
        long ticks = (value - EpochHelper.Epoch).Ticks;
        return GetTagSize(stream) + stream.GetFixed64Size(ticks);
    }
    public override System.DateTime ReadValue(T0 instance, ProtoStream stream)
    {
        // This reverses GetValueSize's conversion by adding the stored offset back onto the epoch.
        long ticks = stream.ReadFixed64();
        System.DateTime value = EpochHelper.Epoch.AddTicks(ticks);
        return value;
    }
    sealed class FieldEnumerator : IEnumerable<MemberDescriptor<T0>>, IEnumerator<MemberDescriptor<T0>>
    {
        MemberDescriptor<T0> current;
        /// <summary>
        /// The state is -2 before enumeration, 0 to 2 while stepping through the descriptors, and
        /// -1 when finished.
        /// </summary>
        int state;
        int initialThreadId;
        public Fixed64DateTimeSerializer<T0> Owner;
        [DebuggerHiddenAttribute]
        public FieldEnumerator(int initialState)
        {
            state = initialState;
            initialThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        }
        [DebuggerHiddenAttribute]
        IEnumerator<MemberDescriptor<T0>> IEnumerable<MemberDescriptor<T0>>.GetEnumerator()
        {
            FieldEnumerator enumerator;
            // Only the first call on the creating thread reuses this object; any other call gets a
            // fresh copy starting at 0, so the same sequence can be enumerated more than once.
            if (System.Threading.Thread.CurrentThread.ManagedThreadId == initialThreadId && state == -2)
            {
                state = 0;
                enumerator = this;
            }
            else
            {
                enumerator = new FieldEnumerator(0) { Owner = Owner };
            }
            return enumerator;
        }
        [DebuggerHiddenAttribute]
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<MemberDescriptor<T0>>)this).GetEnumerator();
        }
        bool System.Collections.IEnumerator.MoveNext()
        {
            switch (state)
            {
                case 0:
                    // Setting -1 first leaves the enumerator finished if CreateDescriptor throws.
                    state = -1;
                    current = Owner.CreateDescriptor<DefaultFieldInfo<T0>>(AttributeScope.Default);
                    state = 1;
                    return true;
                case 1:
                    state = -1;
                    current = Owner.CreateDescriptor<GroupFieldInfo<T0>>(AttributeScope.Group);
                    state = 2;
                    return true;
                // After both descriptors have been yielded, the enumerator ends and later calls to
                // MoveNext return false.
                case 2:
                    state = -1;
                    break;
            }
            return false;
        }
        MemberDescriptor<T0> IEnumerator<MemberDescriptor<T0>>.Current
        {
            [DebuggerHiddenAttribute]
            get
            {
                return current;
            }
        }
        [DebuggerHiddenAttribute]
        void System.Collections.IEnumerator.Reset()
        {
            // A finished sequence cannot be restarted here; a new one is obtained from
            // GetEnumerator.
            throw new NotSupportedException();
        }
        void System.IDisposable.Dispose()
        {
        }
        object System.Collections.IEnumerator.Current
        {
            [DebuggerHiddenAttribute]
            get
            {
                return current;
            }
        }
    }
}
