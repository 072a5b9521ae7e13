// The Office stand-in's half of the user32 stand-in (stubs/user32): it registers the functions that
// answer the add-ins' window calls from OfficeHost's own windows, each known by a window class name.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace OfficeStandIn
{
    internal static class Windows
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr FindWindowFunc([MarshalAs(UnmanagedType.LPStr)] string className, [MarshalAs(UnmanagedType.LPStr)] string windowName);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr FindWindowExFunc(IntPtr parent, IntPtr childAfter, [MarshalAs(UnmanagedType.LPStr)] string className, [MarshalAs(UnmanagedType.LPStr)] string windowName);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr GetForegroundWindowFunc();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetWindowTextFunc(IntPtr window, IntPtr text, int count);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr SetParentFunc(IntPtr child, IntPtr parent);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetClientRectFunc(IntPtr window, IntPtr rect);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int MoveWindowFunc(IntPtr window, int x, int y, int width, int height, int repaint);

        [DllImport("user32.dll")]
        private static extern void RegisterWindowFunctions(IntPtr[] functions);

        private static Dictionary<Control, string> s_classes = new Dictionary<Control, string>();
        private static Delegate[] s_functions;

        /// <summary>
        /// The window the user acts in.
        /// </summary>
        internal static IntPtr Foreground = IntPtr.Zero;

        internal static void Register()
        {
            if (s_functions == null)
            {
                // The MoveWindow entry ignores its repaint argument and always returns 1.
                // GetForegroundWindow gives whatever the Foreground field holds, not the window
                // the system has active.
                s_functions = new Delegate[]
                {
                    new FindWindowFunc((className, windowName) => Find(null, IntPtr.Zero, className, windowName)),
                    new FindWindowExFunc((parent, after, className, windowName) => Find(parent == IntPtr.Zero ? null : Control.FromHandle(parent), after, className, windowName)),
                    new GetForegroundWindowFunc(() => Foreground),
                    new GetWindowTextFunc(GetWindowText),
                    new SetParentFunc(SetParent),
                    new GetClientRectFunc(GetClientRect),
                    new MoveWindowFunc((window, x, y, width, height, repaint) => { Control.FromHandle(window).Bounds = new Rectangle(x, y, width, height); return 1; })
                };
                RegisterWindowFunctions(s_functions.Select(f => Marshal.GetFunctionPointerForDelegate(f)).ToArray());
            }
        }

        internal static T Add<T>(T control, string className, string text) where T : Control
        {
            s_classes[control] = className;
            control.Text = text;
            control.Disposed += delegate { s_classes.Remove(control); };
            return control;
        }

        /// <summary>
        /// Only controls registered through Add can be found here, unlike user32, which searches
        /// every window.
        /// </summary>
        private static IntPtr Find(Control parent, IntPtr after, string className, string windowName)
        {
            IEnumerable<Control> candidates = parent == null ? s_classes.Keys.Where(c => c.Parent == null) : parent.Controls.Cast<Control>();
            bool passed = after == IntPtr.Zero;
            foreach (Control control in candidates.ToList())
            {
                string found;
                if (passed && s_classes.TryGetValue(control, out found) && (className == null || found == className)
                    && (windowName == null || control.Text == windowName))
                {
                    return control.Handle;
                }
                passed = passed || control.Handle == after;
            }
            return IntPtr.Zero;
        }

        private static int GetWindowText(IntPtr window, IntPtr text, int count)
        {
            // Writes UTF-8 bytes, whereas user32's ANSI GetWindowText uses the system code page.
            byte[] bytes = Encoding.UTF8.GetBytes(Control.FromHandle(window).Text);
            int length = Math.Min(bytes.Length, count - 1);
            Marshal.Copy(bytes, 0, text, length);
            Marshal.WriteByte(text, length, 0);
            return length;
        }

        /// <summary>
        /// Puts a window into another as a child; a form stops being a top-level window.
        /// </summary>
        private static IntPtr SetParent(IntPtr child, IntPtr parent)
        {
            Control control = Control.FromHandle(child);
            Control old = control.Parent;
            Form form = control as Form;
            if (form != null)
            {
                form.TopLevel = false;
            }
            Control.FromHandle(parent).Controls.Add(control);
            return old == null ? IntPtr.Zero : old.Handle;
        }

        private static int GetClientRect(IntPtr window, IntPtr rect)
        {
            Size size = Control.FromHandle(window).ClientSize;
            Marshal.Copy(new int[] { 0, 0, size.Width, size.Height }, 0, rect, 4);
            return 1;
        }
    }
}
