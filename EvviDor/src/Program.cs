/*
 * Starts the program. It hooks a last-chance exception handler, keeps the device awake, shows the
 * splash screen, ends other running instances, and runs the post-install steps and a memory check.
 * It then parses the arguments and runs the master form's message loop. The splash form lives in a
 * static field so that startup code elsewhere can write progress to it and close it.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using symenia.Mobile.EvviDor.FeedCore;
using symenia.Mobile.EvviDor.FeedCore.Helpers;
using symenia.Mobile.EvviDor.Properties;
using symenia.Mobile.EvviDor.UiCore;

namespace symenia.Mobile.EvviDor
{
    static class Program 
    {
        /// <summary>
        /// Set by ShowSplashScreen; CloseSplashScreen and WriteSplashInfo need it to have run
        /// first.
        /// </summary>
        private static SplashForm _Splash;
        private static CmdArgs _cmdArgs = new CmdArgs();
        [MTAThread()]
        static void Main(string[] args)
        {
            // Hooked first so that a failure in any later startup step still gets logged.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            CoreHelper.KeepDeviceAwake();
            ShowSplashScreen();
            symenia.Mobile.EvviDor.FeedCore.Helpers.ProcessHelper.KilExistingInstances();
            symenia.Mobile.EvviDor.Objects.Helpers.DoPostInstalProcessing();
            CoreHelper.FreeProgramMemoryIfNeeded(307200);
            _cmdArgs = new CmdArgs(args);
            Application.Run( new Forms.Master(_cmdArgs ));
            // Reached only once the master form closes and Run returns.
            symenia.Mobile.EvviDor.FeedCore.Helpers.ProcessHelper.MyProcess.Kill();
        }
        public static void ShowSplashScreen()
        {
            _Splash = new SplashForm();
            _Splash.Show();
        }
        public static void CloseSplashScreen()
        {
            _Splash.Close();
        }

        public static void WriteSplashInfo(string info)
        {
            _Splash.UpdateInfoLabel(info);
            // Lets pending paint messages run while startup work keeps the UI thread busy.
            Application.DoEvents();
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                CoreHelper.WriteLogEntry("Fatal Exception Handler: " + ex.Message + "\n" + ex.StackTrace + "\n\n");
                if (ex is System.OutOfMemoryException)
                {
                    symenia.Mobile.EvviDor.Objects.Helpers.NotifyOutOfMemory(ex);
                }
                FeedRepository.SaveRepository();
                CoreHelper.SaveTraceBuffer();
                MessageBoxEx.Show("BeyondPod encountered an error and needs to close!\nError: " + ex.Message+"\n\nAdditional information is available in BeyondPodLog.txt file", "Fatal Error!");
            }
        }
    }
}
