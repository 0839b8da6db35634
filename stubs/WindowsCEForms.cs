/*
 * Stand-in for Microsoft.WindowsCE.Forms. A MessageWindow is a live window that other processes
 * find by its text: windows.txt in the device-state folder maps its handle to "pid|text", which
 * the native FindWindow stand-in (coredll.c) reads. Its handle is the loopback UDP port it listens
 * on; PostMessage sends the message there, and the window's WndProc receives it on the thread that
 * created the window (through that thread's synchronization context, the UI thread in a program).
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using DeviceStubs;

namespace Microsoft.WindowsCE.Forms
{
    public struct Message
    {
        public IntPtr HWnd;
        public int Msg;
        public IntPtr WParam;
        public IntPtr LParam;
        public IntPtr Result;

        public static Message Create(IntPtr hWnd, int msg, IntPtr wparam, IntPtr lparam)
        {
            Message m = new Message();
            m.HWnd = hWnd;
            m.Msg = msg;
            m.WParam = wparam;
            m.LParam = lparam;
            return m;
        }
    }

    public class MessageWindow : IDisposable
    {
        private const string TableFile = "windows.txt";
        private readonly UdpClient _Socket;
        private readonly SynchronizationContext _Context;
        private string _Text = string.Empty;

        public MessageWindow()
        {
            _Socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            _Context = SynchronizationContext.Current;
            Thread receiver = new Thread(Receive);
            receiver.IsBackground = true;
            receiver.Start();
            Register();
        }

        public IntPtr Hwnd
        {
            get { return (IntPtr)((IPEndPoint)_Socket.Client.LocalEndPoint).Port; }
        }

        public string Text
        {
            get { return _Text; }
            set { _Text = value ?? string.Empty; Register(); }
        }

        protected virtual void WndProc(ref Message m)
        {
        }

        public static void PostMessage(ref Message m)
        {
            byte[] data = new byte[12];
            BitConverter.GetBytes(m.Msg).CopyTo(data, 0);
            BitConverter.GetBytes(m.WParam.ToInt32()).CopyTo(data, 4);
            BitConverter.GetBytes(m.LParam.ToInt32()).CopyTo(data, 8);
            using (UdpClient client = new UdpClient())
                client.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, m.HWnd.ToInt32()));
        }

        public void Dispose()
        {
            DeviceState.Set(TableFile, Hwnd.ToString(), null);
            _Socket.Close();
        }

        private void Register()
        {
            DeviceState.Set(TableFile, Hwnd.ToString(), Process.GetCurrentProcess().Id + "|" + _Text);
        }

        private void Receive()
        {
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] data;
                try { data = _Socket.Receive(ref from); }
                catch (ObjectDisposedException) { return; }
                catch (SocketException) { return; }
                if (data.Length < 12)
                    continue;
                Message m = Message.Create(Hwnd, BitConverter.ToInt32(data, 0), (IntPtr)BitConverter.ToInt32(data, 4), (IntPtr)BitConverter.ToInt32(data, 8));
                if (_Context != null)
                    _Context.Post(delegate { WndProc(ref m); }, null);
                else
                    WndProc(ref m);
            }
        }
    }

    public enum InputMode
    {
        AlphaCurrent,
        Numeric
    }

    public static class InputModeEditor
    {
        /// <summary>
        /// The desktop keyboard has no input modes: there is nothing to switch.
        /// </summary>
        public static void SetInputMode(Control control, InputMode mode)
        {
        }
    }

    public static class MobileDevice
    {
        /// <summary>
        /// Raised by the device when memory runs low; a desktop never hibernates.
        /// </summary>
        public static event EventHandler Hibernate;
    }
}
