/*
 * Gathers into a list the names that the native OpenSSL object-name table holds for one type. The
 * constructor hands a callback to the native walk, sorted or unsorted. Each callback reads one
 * native record and appends its name, so Result is filled once the constructor returns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using OpenSSL.Core.Interop;

namespace OpenSSL.Core
{
    internal class NameCollector
    {

        private List<string> list;
        public List<string> Result
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.list; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NameCollector(int type, bool isSorted)
        {
            this.list = new List<string>();

            if (isSorted)
            {
                Native.OBJ_NAME_do_all_sorted(type, new Native.ObjectNameHandler(this.OnObjectName), IntPtr.Zero);
            }
            else
            {
                Native.OBJ_NAME_do_all(type, new Native.ObjectNameHandler(this.OnObjectName), IntPtr.Zero);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnObjectName(IntPtr ptr, IntPtr arg)
        {
            // Marshal reads the fields in their declared order, so OBJ_NAME's layout decides which
            // pointer is taken as the name.
            NameCollector.OBJ_NAME obj = (NameCollector.OBJ_NAME)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(NameCollector.OBJ_NAME));
            string item = Native.PtrToStringAnsi(obj.name, false);
            // Duplicates are kept, since nothing checks the list before adding.
            this.list.Add(item);
        }

        private struct OBJ_NAME
        {
            public int type;
            public int alias;
            public IntPtr name;
            public IntPtr data;
        }
    }
}
