/*
 * Declares method implementation option flags in the global namespace; each value is a distinct
 * bit, so options combine with |.
 */
using System.Security.Cryptography;
using System.IO.Compression;


public enum MethodImplOptions
{
	Unmanaged        = 0x0004,
	NoInlining       = 0x0008,
	ForwardRef       = 0x0010,
	Synchronized     = 0x0020,
	NoOptimization   = 0x0040,
	PreserveSig      = 0x0080,
	AggressiveInlining = 0x0002,
	InternalCall     = 0x1000,
}
