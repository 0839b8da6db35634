/*
 * Runs each kind of scheduled operation and checks what it did through the device stubs. The
 * checks cover the phone radio, the wifi adapter's power value, a started program's arguments and
 * a message to a window in another process. Register adds the task, sets it on the device and
 * saves the repository. A test then runs the task with ExecuteTaskFor or through
 * ScheduleRunner.exe. Programs are shell scripts from RecordingScript, and WaitForFile polls their
 * output file.
 */
using System;
using System.IO;
using System.Threading;
using DeviceStubs;
using Microsoft.Win32;
using Microsoft.WindowsCE.Forms;
using symenia.Mobile.BeyondScheduler;
using symenia.Mobile.BeyondScheduler.Core;
using symenia.Mobile.BeyondScheduler.Core.Objects;
using symenia.Mobile.BeyondScheduler.Core.Objects.Operations;
using Xunit;

namespace Scheduler.Tests
{
    public class OperationTests : SchedulerTestBase
    {
        private static ScheduledTask Register(OperationBase operation)
        {
            // The first occurrence is an hour from now with a one-day TimeSpan; each test runs the
            // task itself.
            ScheduledTask task = new ScheduledTask(new Event(DateTime.Now.AddHours(1), 1, new TimeSpan(1, 0, 0, 0)), operation);
            TaskRepository.RegisterTask(task);
            TaskRepository.SetScheduledTaskToDevice(task);
            // Saved to the repository file so that ScheduleRunner.exe, a separate process, can
            // find the task.
            TaskRepository.SaveRepository();
            return task;
        }

        /// <summary>
        /// A script that writes its arguments to a file, for the operations that start a program.
        /// </summary>
        private static string RecordingScript(out string output)
        {
            string dir = Path.Combine(Path.GetTempPath(), "op-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            output = Path.Combine(dir, "args.txt");
            string script = Path.Combine(dir, "program.sh");
            // The script writes all its arguments, joined by spaces through "$*", to the output
            // file, so a test sees exactly what the operation passed.
            File.WriteAllText(script, "#!/bin/sh\necho \"$*\" > " + output + "\n");
            // chmod +x makes the script runnable as a program; WaitForExit ensures that before it
            // is used.
            System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
            return script;
        }

        private static string WaitForFile(string path)
        {
            // Polls up to 5 seconds (100 × 50 ms); the extra 50 ms lets the script finish writing.
            // Returns null if the file never appears.
            for (int i = 0; i < 100 && !File.Exists(path); i++)
                Thread.Sleep(50);
            Thread.Sleep(50);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }

        [Fact]
        public void FlightModeSwitchesThePhoneRadio()
        {
            TaskRepository.ExecuteTaskFor(Register(new OperationFlightMode(OperationFlightMode.FMAction.On)).TaskID);
            // PhoneEnabled is read from a new Telephony after each operation.
            Assert.False(new Telephony().PhoneEnabled);
            TaskRepository.ExecuteTaskFor(Register(new OperationFlightMode(OperationFlightMode.FMAction.Off)).TaskID);
            Assert.True(new Telephony().PhoneEnabled);
        }

        [Fact]
        public void WiFiSwitchesTheAdapterPower()
        {
            const string adapter = "{98c5250d-c29a-4985-ae5f-afe5367e5006}";
            // The registry gets the adapter's key under Suspend and its WLAN1 power value of 0
            // before any switching.
            Registry.LocalMachine.CreateSubKey(@"System\CurrentControlSet\Control\Power\State\Suspend\" + adapter).Close();
            using (RegistryKey state = Registry.LocalMachine.CreateSubKey(@"System\CurrentControlSet\Control\Power\State"))
                state.SetValue(adapter + @"\WLAN1", 0);

            TaskRepository.ExecuteTaskFor(Register(new OperationWiFi(OperationWiFi.WiFiAction.Off)).TaskID);
            // Switching off leaves 4 for the adapter in power.txt, switching on leaves 0.
            Assert.Equal("4", DeviceState.Get("power.txt", adapter + @"\WLAN1", null));
            TaskRepository.ExecuteTaskFor(Register(new OperationWiFi(OperationWiFi.WiFiAction.On)).TaskID);
            Assert.Equal("0", DeviceState.Get("power.txt", adapter + @"\WLAN1", null));
        }

        [Fact]
        public void StartApplicationWakesTheDeviceAndStartsTheProgram()
        {
            string output;
            // The operation gets a backslash path; its name shows only the file name.
            string script = RecordingScript(out output).Replace('/', '\\');
            // Path and arguments are separated by |, and the script records "-x 1".
            OperationBase operation = new OperationStartApplication().CreateInstance(script + "|-x 1");
            Assert.Equal("Start 'program.sh'", operation.Name);

            TaskRepository.ExecuteTaskFor(Register(operation).TaskID);
            Assert.Equal("-x 1", WaitForFile(output));
            // The operation also sets the system entry recorded in power.txt.
            Assert.Equal("0x00400000", DeviceState.Get("power.txt", "system", null));

            // An empty path only logs an error.
            TaskRepository.ExecuteTaskFor(Register(new OperationStartApplication().CreateInstance("|")).TaskID);
            Assert.Contains("Application path does not exist!", Log);
        }

        private class RecordingWindow : MessageWindow
        {
            public readonly ManualResetEvent Received = new ManualResetEvent(false);
            public Message Last;

            /// <summary>
            /// Keeps only the last message and signals Received, which the test waits on.
            /// </summary>
            protected override void WndProc(ref Message m)
            {
                Last = m;
                Received.Set();
            }
        }

        [Fact]
        public void PodcastUpdatePostsToTheAppsWindowInAnotherProcess()
        {
            ScheduledTask task = Register(new OperationStartBeyondPodUpdate().CreateInstance("News|0|"));
            using (RecordingWindow window = new RecordingWindow())
            {
                // The window carries the handler's name so the operation in the runner process can
                // find it.
                window.Text = OperationStartBeyondPodUpdate.BeyondPodHandlerWindowName;
                RunProgram("ScheduleRunner.exe", task.TaskID);
                Assert.True(window.Received.WaitOne(5000), "no message reached the window");
                Assert.Equal(OperationStartBeyondPodUpdate.WM_CUSTOMMSG, window.Last.Msg);
                // The message carries the task's number in WParam.
                Assert.Equal(task.TaskNumber, window.Last.WParam.ToInt32());
            }
        }

        [Fact]
        public void PodcastUpdateStartsTheAppWhenNoWindowIsOpen()
        {
            string output;
            string app = RecordingScript(out output);
            // With a feed name and 0, the app is started with the name followed by autoexit.
            TaskRepository.ExecuteTaskFor(Register(new OperationStartBeyondPodUpdate().CreateInstance("News|0|" + app)).TaskID);
            Assert.Equal("News autoexit", WaitForFile(output));
            // Deleted so the next wait sees only the next run's output.
            File.Delete(output);

            // With no name and 1, the only argument is BPALLFEEDS.
            TaskRepository.ExecuteTaskFor(Register(new OperationStartBeyondPodUpdate().CreateInstance("|1|" + app)).TaskID);
            Assert.Equal("BPALLFEEDS", WaitForFile(output));
            File.Delete(output);

            // A task made in the scheduler UI names no path: the app is found in the shared install folder.
            string installed = Path.Combine(Configuration.ApplicationInstallPath, "EvviDor.exe");
            // The copy in the install folder is the same script and writes to the same output
            // file; finally removes it.
            File.Copy(app, installed, true);
            try
            {
                TaskRepository.ExecuteTaskFor(Register(new OperationStartBeyondPodUpdate().CreateInstance("Technology|0|")).TaskID);
                Assert.Equal("Technology autoexit", WaitForFile(output));
            }
            finally
            {
                File.Delete(installed);
            }
        }
    }
}
