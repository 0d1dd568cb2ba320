/*
 * Bootstraps the setup program: the constructor makes dependencies load from embedded resources
 * and routes any unhandled UI-thread exception to a log write, an error dialog and process exit.
 * At startup it checks for another process with the same name. If one exists, it searches
 * top-level windows with a fixed title for one owned by that process, restores and focuses it,
 * then ends this process. ActiveWindow is shared state that SelfMessageBox reads to choose its
 * owner.
 */
using EvriVio.Setup.Utils;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows;

namespace EvriVio.Setup
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        // P/Invokes
        [DllImport("User32.dll")]
        static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [DllImport("User32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll")]
        static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern Int32 GetWindowThreadProcessId(IntPtr hwnd, out int ID);
        public const int SW_RESTORE = 9;

        public App()
        {
            // Hooked in the constructor so it is in place before any dependency is first needed;
            // the runtime raises it only after normal probing fails.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            DispatcherUnhandledException += App_DispatcherUnhandledException;
        }

        /// <summary>
        /// 正在活动的窗口
        /// </summary>
        public static Window ActiveWindow
        {
            get;
            set;
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            //取得dll资源
            string resource = "EvriVio.Setup." + new AssemblyName(args.Name).Name + ".dll";
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
            {
                if (stream == null)
                    return null;
                byte[] assemblyData = new byte[stream.Length];
                stream.Read(assemblyData, 0, assemblyData.Length);
                return Assembly.Load(assemblyData);
            }
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Any failure while logging is swallowed, because an exception escaping a pool work
            // item would itself end the process.
            WaitCallback handle = delegate (object state)
            {
                try
                {
                    LoggerHelper.WriteError(e.Exception.Message + "\r\n" + e.Exception.ToString() + "\r\n" + e.Exception.Source + "\r\n", "程序崩溃", "卸载程序", ErrorLevel.Error, "", "");
                }
                catch
                { }
            };
            ThreadPool.UnsafeQueueUserWorkItem(handle, null);
            // The dialog is modal, so shutdown waits until the user dismisses it; the process then
            // exits with code 0 whatever the error was.
            SelfMessageBox.Show("程序运行出错！", SelfMessageBox.MessageBoxType.Nomal);
            if (App.Current != null)
                App.Current.Shutdown();
            e.Handled = true;
            Environment.Exit(0);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // 已有同名进程在运行时，把它的窗口带到前台并退出本进程
            System.Diagnostics.Process current = System.Diagnostics.Process.GetCurrentProcess();
            System.Diagnostics.Process running = System.Diagnostics.Process.GetProcessesByName(current.ProcessName).FirstOrDefault(p => p.Id != current.Id);
            if (running != null)
            {
                HandleRunningInstance(running);
                Shutdown();
                Environment.Exit(0);
            }
        }

        public static void HandleRunningInstance(System.Diagnostics.Process instance)
        {
            // The title depends on whether the other process name contains "Update", and the
            // window text must match it exactly.
            string titleName = "字加";
            if (instance.ProcessName.Contains("Update"))
            {
                titleName = "字加更新";
            }
            // Codes from the helper are 0 for no further window with the title, 1 for one owned by
            // the instance, and 2 for one owned by another process, after which the loop searches
            // again.
            int ret = 2;
            IntPtr intPtr = IntPtr.Zero;
            while (ret == 2)
            {
                ret = FindWindow(titleName, instance, ref intPtr);
            }
            if (ret == 1)
            {
                ShowWindowAsync(intPtr, SW_RESTORE);
                SetForegroundWindow(intPtr);
            }
            else
                Console.WriteLine(ret);
        }
        /// <summary>
        /// hWnd is updated whenever a matching window is found, which lets repeated calls walk
        /// forward through the top-level windows.
        /// </summary>
        private static int FindWindow(string titleName, System.Diagnostics.Process instance, ref IntPtr hWnd)
        {
            // Passing hWnd as the child to start after means the next search runs among the
            // top-level windows that follow the previously found one.
            IntPtr lwnd = FindWindowEx(IntPtr.Zero, hWnd, null, titleName);
            if (lwnd == IntPtr.Zero)
                return 0;

            int lpid = -1;
            GetWindowThreadProcessId(lwnd, out lpid);
            if (lpid == instance.Id)
            {
                hWnd = lwnd;
                return 1; // Success
            }
            else
            {
                hWnd = lwnd;
                return 2; // Window found but process is different
            }
        }
    }
}
