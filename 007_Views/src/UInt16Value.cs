/*
 * Holds an unsigned 16-bit value on the shared l base and converts boxed objects and other value
 * kinds into it. SetBoxedValue picks an explicit cast for common numeric types and falls back to
 * Convert.ToUInt16. ReadFrom first copies the source's cjo result through nb, then switches on the
 * source's VT kind and throws for kinds it does not handle. Clone copies both the value and that
 * cjo result.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

/// <summary>
/// Value holding an unsigned 16-bit integer.
/// </summary>
internal sealed class UInt16Value : l
{
    /// <summary>
    /// Better acccess to set or get the short value.
    /// </summary>
    private UInt16 _value;

    /// <summary>
    /// Gets the value.
    /// </summary>
    public UInt16 GetValue() { return _value; }

    /// <summary>
    /// Sets the value.
    /// </summary>
    public void SetValue(UInt16 value) { this._value = value; }

    public override object GetBoxedValue() { return GetValue(); }

    public override void SetBoxedValue(object value)
    {
        // These casts are not range-checked unless the build enables checked arithmetic, so values
        // wrap. An int 65537 becomes 1, and a short -1 becomes 65535.
        if (value is short)
        {
            SetValue((UInt16)(short)value);
        }
        else if (value is int)
        {
            SetValue((UInt16)(int)value);
        }
        else if (value is long)
        {
            SetValue((ushort)(long)value);
        }
        else if (value is uint)
        {
            SetValue((ushort)(uint)value);
        }
        else if (value is ulong)
        {
            SetValue((ushort)(ulong)value);
        }
        else if (value is float)
        {
            // Casting a float or double drops the fraction, so 3.9 becomes 3.
            SetValue((ushort)(float)value);
        }
        else if (value is double)
        {
            SetValue((ushort)(double)value);
        }
        else
        {
            // Other types, including ushort and strings, go through Convert.ToUInt16. It throws on
            // out-of-range values, unlike the casts above, and turns null into 0.
            SetValue(Convert.ToUInt16(value));
        }
    }

    /// <summary>
    /// Creates a deep copy of this instance, changes will not be reected in the new instance.
    /// </summary>
    public override l Clone()
    {
        var ret = new UInt16Value();
        ret.SetValue(this._value);
        // The cjo result is carried over through nb so that the copy matches this instance in both
        // fields.
        ret.nb(this.cjo());
        return ret;
    }

    /// <summary>
    /// Takes over the value of another instance, converting it to an unsigned short.
    /// </summary>
    /// <returns>This instance.</returns>
    public override l ReadFrom(l from)
    {
        // The cjo result is copied before the switch, so it is already overwritten even when the
        // default case throws.
        this.nb(from.cjo());
        switch (from.nb())
        {
            case VT.BOOLEAN:
                // A Boolean passes through Convert.ToByte, so true gives 1 and false gives 0.
                SetValue(Convert.ToByte(((eq)from).app()));
                break;
            case VT.INT16:
                SetValue((UInt16)((q)from).nq());
                break;
            case VT.BYTE:
                SetValue((UInt16)((dl)from).amc());
                break;
            case VT.INT:
                SetValue((UInt16)((IntValue)from).GetValue());
                break;
            case VT.ENUM:
                SetValue((UInt16)((gb)from).atz());
                break;
            case VT.UINT16:
                SetValue(((UInt16Value)from).GetValue());
                break;
            case VT.DOUBLE:
                SetValue((UInt16)((w)from).ny());
                break;
            case VT.MULT_PID:
                SetValue((UInt16)((s)from).nw());
                break;
            case VT.STRING:
                SetValue((UInt16)((dq)from).amj());
                break;
            case VT.UINT32:
                // UINT32 and INT16_ARRAY go through Convert.ToUInt16 rather than a cast, so an
                // out-of-range value throws instead of wrapping.
                SetValue(System.Convert.ToUInt16(((ce)from).aah()));
                break;
            case VT.INT16_ARRAY:
                SetValue(System.Convert.ToUInt16(((je)from).bdp()));
                break;
            case VT.INTPTR:
                SetValue((UInt16)(IntPtr)((jb)from).bdd());
                break;
            case VT.UINTPTR:
                SetValue((UInt16)(UIntPtr)((ds)from).amn());
                break;
            case VT.SINGLE:
                SetValue((UInt16)((FloatValue)from).GetValue());
                break;
            case VT.UINT64:
                SetValue((UInt16)((fw)from).atk());
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        return this;
    }
}
