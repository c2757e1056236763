/// <summary>
/// Static helpers read and write single bits and contiguous bit fields inside uint, ushort and byte
/// values, with bit 0 the least significant. Setters take the value by ref and overwrite it in
/// place. Field methods shift left to discard the bits above the field, then shift right to discard
/// the bits below it and align the field at bit 0.
/// </summary>
public class BitField
{
	public static bool getbit(uint v, int n)
	{
		return((int)v & (1 << n)) == (1 << n);
	}

	public static void setbit(ref uint v, int n, bool b)
	{
		if (b)
			v = v | ((uint)1 << n);
		else
			v = v & ~((uint)1 << n);
	}

	public static bool getbit(ushort v, int n)
	{
		return((int)v & (1 << n)) == (1 << n);
	}

	public static void setbit(ref ushort v, int n, bool b)
	{
		if (b)
			v = (ushort) (v | ((ushort)1 << n));
		else
			v = (ushort) (v & ~((ushort)1 << n));
	}

	public static bool getbit(byte v, int n)
	{
		return((int)v & (1 << n)) == (1 << n);
	}

	public static void setbit(ref byte v, int n, bool b)
	{
		if (b)
			v = (byte) (v | ((byte)1 << n));
		else
			v = (byte) (v & ~((byte)1 << n));
	}

	public static uint getfield(uint v, int from, int len)
	{
		// Example: v = 0xF0, from = 4, len = 4 gives v << 24 = 0xF0000000, then >> 28 = 0xF.
		return((v << 32-from-len) >> 32-len);
	}

	public static ushort getfield(ushort v, int from, int len)
	{
		return((ushort) (((ushort) (v << 16-from-len)) >> 16-len));
	}

	public static byte getfield(byte v, int from, int len)
	{
		return((byte)(((byte)(v << 8-from-len)) >> 8-len));
	}

	public static void setfield(ref uint v, int from, int len, uint field)
	{
		field = (field << 32-len) >> (32-from-len);
		// mask has zeros exactly over the field, so the AND clears the old field bits and keeps
		// every other bit. The line above trims field to len bits before moving it into place.
		uint mask = ~((uint.MaxValue << 32-len) >> (32-from-len));

		v = (v & mask) | field;
	}

	public static void setfield(ref ushort v, int from, int len, ushort field)
	{
		field = (ushort) (((ushort) (field << 16-len)) >> (16-from-len));

		ushort mask = (ushort) ~((ushort) (ushort.MaxValue << 16-len) >> (16-from-len));
		v = (ushort) ((v & mask) | field);
	}

	public static void setfield(ref byte v, int from, int len, byte field)
	{
		field = (byte) ((byte) (field << 8-len) >> (8-from-len));

		byte mask = (byte) ~((byte) (((byte) (byte.MaxValue << 8-len)) >> (8-from-len)));
		v = (byte)((v & mask) | field);
	}
}
