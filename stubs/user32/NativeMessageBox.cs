// Stand-in for the Win32 message box (user32.dll MessageBox): maps the project's DllImport to the built stand-in library and answers with `answer`.
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityStandIn
{
    /// <summary>
    /// Install maps "user32.dll" in the IVE assembly to the stand-in library (built from
    /// stubs/user32/user32.c) and gives it a callback that prints "[message box] caption: text"
    /// and returns the Win32 button id for the next answer (yes 6, no 7, ok 1, cancel 2, abort 3,
    /// retry 4, ignore 5, try 10, continue 11). Without an answer, an OK box says ok, a Yes/No box
    /// no, and any other box cancel.
    /// </summary>
    public static unsafe class NativeMessageBox
    {
        static bool installed;

        // A resolver can be set once for an assembly: later calls (a new stage in the same process) keep it.
        public static void Install(Assembly iveAssembly, string nativeLibPath)
        {
            if (installed) return;
            installed = true;
            IntPtr lib = NativeLibrary.Load(nativeLibPath);
            NativeLibrary.SetDllImportResolver(iveAssembly, (name, assembly, path) =>
                name == "user32.dll" || name == "user32" ? lib : IntPtr.Zero);
            var setCallback = (delegate* unmanaged<delegate* unmanaged<IntPtr, IntPtr, IntPtr, uint, int>, void>)
                NativeLibrary.GetExport(lib, "standin_set_message_box_callback");
            setCallback(&Show);
        }

        [UnmanagedCallersOnly]
        static int Show(IntPtr hwnd, IntPtr text, IntPtr caption, uint type)
        {
            Runtime.Log("[message box] " + Marshal.PtrToStringUTF8(caption) + ": " + Marshal.PtrToStringUTF8(text));
            uint buttons = type & 0xF;
            string fallback = buttons == 0 ? "ok" : buttons == 4 ? "no" : "cancel";
            switch (Prompts.NextAnswer(fallback).Trim().ToLowerInvariant())
            {
                case "ok": return 1;
                case "cancel": return 2;
                case "abort": return 3;
                case "retry": return 4;
                case "ignore": return 5;
                case "yes": return 6;
                case "no": return 7;
                case "try": return 10;
                case "continue": return 11;
                default: return buttons == 0 ? 1 : 2;
            }
        }
    }
}
