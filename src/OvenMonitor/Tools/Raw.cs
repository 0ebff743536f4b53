using System;
using System.IO;
using System.Runtime.InteropServices;

namespace OvenMonitor.Tools
{
    /// <summary>
    /// Writes and reads primitives and sequential structs as their raw memory bytes (Marshal
    /// layout, little-endian as on the PC), as the profile and licence files store them.
    /// </summary>
    public static class Raw
    {
        public static void serialize(Stream aStream, object aValue)
        {
            byte[] buffer = StructToByteArray(aValue);
            aStream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Reads as many bytes as aTemplate's type takes; a stream that ends first throws.
        /// </summary>
        public static object deserialize(Stream aStream, object aTemplate)
        {
            byte[] buffer = new byte[Marshal.SizeOf(aTemplate.GetType())];
            int count = 0;
            while (count < buffer.Length)
            {
                int read = aStream.Read(buffer, count, buffer.Length - count);
                if (read <= 0) throw new EndOfStreamException();
                count += read;
            }
            return byteArrayToStruct(buffer, aTemplate.GetType());
        }

        public static byte[] StructToByteArray(object aValue)
        {
            byte[] buffer = new byte[Marshal.SizeOf(aValue.GetType())];
            IntPtr memory = Marshal.AllocHGlobal(buffer.Length);
            try
            {
                Marshal.StructureToPtr(aValue, memory, false);
                Marshal.Copy(memory, buffer, 0, buffer.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(memory);
            }
            return buffer;
        }

        public static object byteArrayToStruct(byte[] aBuffer, Type aType)
        {
            GCHandle handle = GCHandle.Alloc(aBuffer, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure(handle.AddrOfPinnedObject(), aType);
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
