// Stand-in for the part of Windows' user32.dll that delivers a sent message to a window: the
// native stand-in (win32stub.c) calls Send for SendMessage and for the WM_DEVICECHANGE
// broadcasts. Not part of the program; it lets PelnoLor run on Linux under Mono.
using System;
using System.Reflection;
using System.Windows.Forms;

namespace Win32Stub
{
    public static class WindowMessages
    {
        private static readonly MethodInfo WndProc =
            typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Runs the window's WndProc on the window's own thread and waits for it, as SendMessage
        /// does. A window that is gone, or a WndProc that throws, gives 0.
        /// </summary>
        public static IntPtr Send(IntPtr hWnd, int Msg, IntPtr WParam, IntPtr LParam)
        {
            Control Window = Control.FromHandle(hWnd);
            if (Window == null)
                return IntPtr.Zero;

            Func<IntPtr> Call = () =>
            {
                object[] Args = { Message.Create(hWnd, Msg, WParam, LParam) };
                WndProc.Invoke(Window, Args);
                return ((Message) Args[0]).Result;
            };

            try
            {
                if (!Window.InvokeRequired)
                    return Call();

                IAsyncResult Pending = Window.BeginInvoke(Call);
                while (!Pending.AsyncWaitHandle.WaitOne(50))
                {
                    if (Window.IsDisposed || !Window.IsHandleCreated)
                        return IntPtr.Zero;
                }

                return (IntPtr) Window.EndInvoke(Pending);
            }
            catch (Exception Ex)
            {
                Console.Error.WriteLine("Win32Stub: message 0x" + Msg.ToString("X") + ": " + Ex);
                return IntPtr.Zero;
            }
        }
    }
}
