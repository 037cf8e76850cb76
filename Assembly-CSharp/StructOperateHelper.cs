/*
 * Converts structures to byte arrays and back by copying through a temporary unmanaged buffer
 * sized by Marshal.SizeOf, which is freed once the copy is done.
 */
using System;
using System.Runtime.InteropServices;


public class StructOperateHelper
{
	public static int GetStructSize(object obj)
	{
		return Marshal.SizeOf(obj);
	}
	public static int GetStructSize(Type type)
	{
		return Marshal.SizeOf(type);
	}
	public static byte[] StructToBytes(object obj)
	{
		int size = Marshal.SizeOf(obj);
		IntPtr intPtr = Marshal.AllocHGlobal(size);
		Marshal.StructureToPtr(obj, intPtr, fDeleteOld: false);
		byte[] bytes = new byte[size];
		Marshal.Copy(intPtr, bytes, 0, bytes.Length);
		Marshal.FreeHGlobal(intPtr);
		return bytes;
	}
	/// <summary>
	/// Returns null when bytes is shorter than the type's marshaled size; any bytes past that size
	/// are ignored.
	/// </summary>
	public static object ByteToStruct(byte[] bytes, Type type)
	{
		int size = Marshal.SizeOf(type);
		if (size > bytes.Length)
		{
			return null;
		}
		IntPtr intPtr = Marshal.AllocHGlobal(size);
		Marshal.Copy(bytes, 0, intPtr, size);
		object result = Marshal.PtrToStructure(intPtr, type);
		Marshal.FreeHGlobal(intPtr);
		return result;
	}
}
