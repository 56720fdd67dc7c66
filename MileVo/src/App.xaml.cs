using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Diagnostics;

namespace MileVo
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        private Mutex mutex;
        public App()
        {
            Startup += App_Startup;
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            Exit += App_Exit;
        }
        private void App_Startup(object sender, StartupEventArgs e)
        {
            // Check duplicated process
            bool isFirst = false;
            string name = Process.GetCurrentProcess().ProcessName;
            // The mutex is named after the process name and first owned here. The field keeps it
            // referenced for the app's lifetime, so a later copy sees isFirst false.
            mutex = new Mutex(true, name, out isFirst);
            if (!isFirst)
            {
                // This ends the process at once, so the second copy never runs InitParameters.
                Environment.Exit(0);
            }

            Global.cmdLine = e.Args;
            Global.InitParameters();
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                e.Handled = true;          // This exception has been handled. The application will continue to execute.
                Global.SaveLogFile(e.Exception, Global.ExceptionType.DispatcherUnhandledException);
            }
            catch (Exception)
            {
                // If logging fails, the exception is left unhandled so the failure still
                // surfaces; posting it back to the dispatcher would only bring it here again.
                e.Handled = false;
            }
        }

        /// <summary>
        /// This event cannot cancel the crash; the runtime still ends the process afterwards, so
        /// the handler only logs.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                Global.SaveLogFile(e.ExceptionObject as Exception, Global.ExceptionType.ThreadUnhandledException);
            }
            catch (Exception ex)
            {
                this.Dispatcher.BeginInvoke((Action)(() => {
                    throw ex;
                }));
            }
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            try
            {
                // This marks the exception observed first, so the task's unobserved-exception
                // policy does not escalate it even if logging throws.
                e.SetObserved();
                Global.SaveLogFile(e.Exception, Global.ExceptionType.UnobservedTaskException);
            }
            catch (Exception)
            {
                // Rethrowing here, on the finalizer thread, would end the process.
            }
        }

        private void App_Exit(object sender, ExitEventArgs e)
        {
            
        }

    }
}
