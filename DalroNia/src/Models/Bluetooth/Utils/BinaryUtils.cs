/*
 * Converts between byte arrays and marshalled structs by copying through a temporary block of
 * unmanaged memory, which a finally block frees on every path. Reading returns null on bad input,
 * while writing lets errors reach the caller.
 */
using System;
using System.Runtime.InteropServices;

namespace DalroNia.Models.Bluetooth.Utils
{
    public class BinaryUtils
    {
        /// <summary>
        /// Returns null for a null or empty buffer. Because every exception in the try is caught
        /// and dropped, it also returns null when the type cannot be marshalled or the buffer is
        /// shorter than Marshal.SizeOf(objType). Only the first objSize bytes are read: a 70-byte
        /// buffer given a 65-byte frame type yields a struct built from bytes 0 to 64. The buffer
        /// is never replaced despite being passed by ref.
        /// </summary>
        public static object GetObjectFromBytes(ref byte[] buffer, Type objType)
        {
            object obj = null;
            if (buffer != null && buffer.Length > 0)
            {
                IntPtr ptr = IntPtr.Zero;

                try
                {
                    int objSize = Marshal.SizeOf(objType);

                    if (objSize > 0)
                    {
                        if (buffer.Length < objSize)
                        {
                            throw new Exception(string.Format("Buffer smaller than needed for creation of object of type {0}", objType));
                        }

                        ptr = Marshal.AllocHGlobal(objSize);
                        if (ptr != IntPtr.Zero)
                        {
                            Marshal.Copy(buffer, 0, ptr, objSize);
                            obj = Marshal.PtrToStructure(ptr, objType);
                        }
                        else
                        {
                            throw new Exception(string.Format("Couldn't allocate memory to create object of type {0}", objType));
                        }
                    }

                }
                catch (Exception)
                {
                }
                finally
                {
                    if (ptr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptr);
                    }
                }
            }

            return obj;
        }

        /// <summary>
        /// The result's length equals the marshalled size, 65 for each frame struct in Structs.
        /// There is no catch here, so a null argument or a type the marshaller rejects throws to
        /// the caller.
        /// </summary>
        public static byte[] GetBytesFromObject(object str)
        {
            byte[] bytes = null;

            IntPtr ptr = IntPtr.Zero;

            try
            {
                int objSize = Marshal.SizeOf(str);

                if (objSize > 0)
                {
                    bytes = new byte[objSize];

                    ptr = Marshal.AllocHGlobal(objSize);
                    if (ptr != IntPtr.Zero)
                    {
                        // The freshly allocated block holds nothing to release, so nothing is
                        // freed before writing into it.
                        Marshal.StructureToPtr(str, ptr, false);
                        Marshal.Copy(ptr, bytes, 0, objSize);
                    }
                    else
                    {
                        throw new Exception(string.Format("Couldn't allocate memory to create object of type {0}", str.GetType()));
                    }
                }
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }

            return bytes;
        }
    }
}
