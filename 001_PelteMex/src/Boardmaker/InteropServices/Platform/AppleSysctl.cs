using System.Runtime.InteropServices;
using System.Text;

namespace Boardmaker.InteropServices.Platform;

/// <summary>
/// Reads values via <c>sysctlbyname</c>, which on Apple platforms resolves both
/// <c>hw.*</c> hardware quantities and boot-time <c>kern.*</c> switches.
/// </summary>
public static class AppleSysctl {
	private const string LibSystem = "/usr/lib/libSystem.B.dylib";

	[DllImport(LibSystem)]
	private static extern int sysctlbyname(
		string name,
		byte[]? oldp,
		ref nuint oldlenp,
		nint newp,
		nuint newlen);

	/// <summary>Reads an unsigned int32 or int64 value, returning <see langword="null"/> if absent.</summary>
	public static long? ReadInt64(string name) {
		// Eight bytes hold the largest value read here; a value bigger than the buffer makes the
		// call fail, giving null.
		byte[] buf = new byte[8];
		nuint len = (nuint)buf.Length;
		// len comes back as the size actually written, which tells a 32-bit value apart from a
		// 64-bit one.
		return sysctlbyname(name, buf, ref len, 0, 0) != 0 ? null
			: len == 4 ? BitConverter.ToUInt32(buf, 0)
			: len == 8 ? BitConverter.ToInt64(buf, 0)
			: null;
	}

	/// <summary>Reads a NUL-terminated string value, returning <see langword="null"/> if absent.</summary>
	public static string? ReadString(string name) {
		nuint len = 0;
		// The first call passes no buffer and only asks for the size the value needs.
		if (sysctlbyname(name, null, ref len, 0, 0) != 0 || len == 0) {
			return null;
		}

		// The value can change between the two calls; the second call updates len to the bytes
		// actually written.
		byte[] buf = new byte[len];
		if (sysctlbyname(name, buf, ref len, 0, 0) != 0) {
			return null;
		}

		// The reported length includes the NUL terminator, which is trimmed off.
		return Encoding.UTF8.GetString(buf, 0, (int)len).TrimEnd('\0');
	}
}
