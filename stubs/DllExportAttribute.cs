// Stand-in for RGiesecke.DllExport.DllExportAttribute (package UnmanagedExports, which no registry here serves).
// It only lets PingLibrary.cs compile: the native export that the real package writes is a Windows build step, not done here.
using System;
using System.Runtime.InteropServices;

namespace RGiesecke.DllExport
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class DllExportAttribute : Attribute
    {
        public DllExportAttribute(string exportName)
        {
        }

        public CallingConvention CallingConvention { get; set; }
    }
}
