/// <summary>
/// Packs a door's boolean state into the bits of one integer. Each StateFlagIdx constant is a bit
/// position, and each property reads or writes its bit through Utils. Because this is a struct, a
/// setter changes only the copy it is called on, so a DoorState kept in a field must be set through
/// that field.
/// </summary>
public struct DoorState {
    public int m_Flags;

    private DoorState( int _doorStateFlags ) {
        m_Flags = _doorStateFlags;
    }

    /// <summary>
    /// These values are bit positions, not masks.
    /// </summary>
    public static class StateFlagIdx {
        public const int IsOpen = 0; // 1 bit
        public const int IsAlive = 1; // 1 bit
        public const int Powered = 2; // 1 bit
        public const int HasExternalSecurity = 3; // 1 bit
        public const int IsSecure = 4; // 1 bit
        public const int IsForcedOpen = 5; // 1 bit
        public const int IsFastOpen = 6; // 1 bit
    }

    /// <summary>
    /// Returns true only when the write altered m_Flags, so setting a flag to the value it already
    /// holds returns false.
    /// </summary>
    public bool SetStateFlag( int _flagIdx, bool _value ) {
        int oldFlags = m_Flags;
        Utils.Set( _flagIdx, _value, ref m_Flags );
        return !(oldFlags == m_Flags);
    }

    public bool IsOpen {
        get { return Utils.IsSet(StateFlagIdx.IsOpen, m_Flags); }
        // The property setters discard SetStateFlag's result; call SetStateFlag directly when the
        // caller needs to know whether the bit changed.
        set { SetStateFlag(StateFlagIdx.IsOpen, value); }
    }
    public bool IsFastOpen {
        get { return Utils.IsSet(StateFlagIdx.IsFastOpen, m_Flags); }
        set { SetStateFlag(StateFlagIdx.IsFastOpen, value); }
    }
    public bool IsAlive {
        get { return Utils.IsSet(StateFlagIdx.IsAlive, m_Flags); }
        set { SetStateFlag(StateFlagIdx.IsAlive, value); }
    }
    public bool Powered {
        get { return Utils.IsSet(StateFlagIdx.Powered, m_Flags); }
        set { SetStateFlag(StateFlagIdx.Powered, value); }
    }
    public bool HasExternalSecurity {
        get { return Utils.IsSet(StateFlagIdx.HasExternalSecurity, m_Flags); }
        set { SetStateFlag(StateFlagIdx.HasExternalSecurity, value); }
    }
    public bool IsSecure {
        get { return Utils.IsSet(StateFlagIdx.IsSecure, m_Flags); }
        set { SetStateFlag(StateFlagIdx.IsSecure, value); }
    }
    public bool IsForcedOpen {
        get { return Utils.IsSet(StateFlagIdx.IsForcedOpen, m_Flags); }
        set { SetStateFlag(StateFlagIdx.IsForcedOpen, value); }
    }

    /// <summary>
    /// Ignores the current flags and wraps the given integer in a new DoorState, which is the route
    /// to the private constructor from outside the struct.
    /// </summary>
    public DoorState ValueOf( int _doorStateFlags ) {
        return new DoorState( _doorStateFlags );
    }

    public override string ToString() {
        return Utils.FormatProps(this);
    }
}
