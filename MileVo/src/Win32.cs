using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace MileVo
{
    public class Win32
    {
        [DllImport("user32.dll")]
        public static extern short GetKeyState(int nVirtKey);
    }

    /// <summary>
    /// Sleeps with the system timer at 1 ms resolution, so short waits are not rounded up to the
    /// default tick of about 15.6 ms.
    /// </summary>
    public static class HighPrecisionTimer
    {
        [DllImport("winmm.dll")]
        private static extern uint timeBeginPeriod(uint uPeriod);
        [DllImport("winmm.dll")]
        private static extern uint timeEndPeriod(uint uPeriod);

        public static void Sleep(int ms)
        {
            timeBeginPeriod(1);
            Thread.Sleep(ms);
            timeEndPeriod(1);
        }
    }

    public static class DispatcherHelper
    {
        /// <summary>
        /// Runs the dispatcher until everything queued above Background priority has been handled.
        /// </summary>
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        private static object ExitFrame(object frame)
        {
            ((DispatcherFrame)frame).Continue = false;
            return null;
        }
    }
}
