/*
 * Copies a structure's marshalled layout into a byte array and rebuilds a structure from such
 * bytes. Both directions go through a temporary unmanaged buffer, which is freed even when
 * marshalling throws.
 */
using System;
using System.Runtime.InteropServices;

namespace WindowsApplication1
{
    /// <summary>
    /// Zamiana struktur o sekwencyjnym układzie (np. _Packet) na bajty i z powrotem
    /// </summary>
    public static class Raw
    {
        public static byte[] Serialize(object Data)
        {
            // The size comes from the runtime type's marshalled layout, padding included: a
            // sequential int then byte gives 4 + 1 + 3 = 8 bytes.
            int Size = Marshal.SizeOf(Data);
            byte[] Bytes = new byte[Size];
            IntPtr Buffer = Marshal.AllocHGlobal(Size);
            try
            {
                Marshal.StructureToPtr(Data, Buffer, false);
                Marshal.Copy(Buffer, Bytes, 0, Size);
            }
            finally
            {
                Marshal.FreeHGlobal(Buffer);
            }
            return Bytes;
        }

        public static object Deserialize(byte[] Bytes, Type DataType)
        {
            int Size = Marshal.SizeOf(DataType);
            IntPtr Buffer = Marshal.AllocHGlobal(Size);
            try
            {
                // Bytes must hold at least Size bytes, or Marshal.Copy throws. Any bytes past Size
                // are ignored.
                Marshal.Copy(Bytes, 0, Buffer, Size);
                return Marshal.PtrToStructure(Buffer, DataType);
            }
            finally
            {
                Marshal.FreeHGlobal(Buffer);
            }
        }
    }
}
