/*
 * Base class for the scheduler tests. The static constructor points DEVICE_STATE_DIR at a temp
 * folder named after the process ID and sets MONO_IOMAP before any test instance is built. Each
 * instance constructor then empties the task repository, deletes the repository and log files, and
 * clears the device-state folder. The assembly attribute runs tests one at a time because they
 * share this static repository and these files. RunProgram starts a program under mono and fails
 * the test unless it exits with 0 within 60 seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using DeviceStubs;
using symenia.Mobile.BeyondScheduler.Core;
using symenia.Mobile.BeyondScheduler.Core.Objects;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Scheduler.Tests
{
    /// <summary>
    /// Each test starts with no tasks, no log and a fresh device-state folder of its own process.
    /// </summary>
    public abstract class SchedulerTestBase
    {
        static SchedulerTestBase()
        {
            Environment.SetEnvironmentVariable("DEVICE_STATE_DIR", Path.Combine(Path.GetTempPath(), "scheduler-tests-" + Process.GetCurrentProcess().Id));
            Environment.SetEnvironmentVariable("MONO_IOMAP", "all");
        }

        protected SchedulerTestBase()
        {
            // Unregistering every task leaves the shared static repository empty for the next
            // test.
            foreach (ScheduledTask task in TaskRepository.GetAllTasks())
                TaskRepository.UnregisterTask(task);
            // File.Delete does nothing when the file is absent, so the first test needs no special
            // case.
            File.Delete(Configuration.RepositoryFilePath);
            File.Delete(Configuration.LogFilePath);
            foreach (string file in Directory.GetFiles(DeviceState.Folder))
                File.Delete(file);
        }

        protected static string Log
        {
            get { return File.Exists(Configuration.LogFilePath) ? File.ReadAllText(Configuration.LogFilePath) : string.Empty; }
        }

        /// <summary>
        /// Runs the runner as the device does, in a process of its own.
        /// </summary>
        protected static void RunProgram(string exe, string arguments)
        {
            // The program path is quoted so that an install path with spaces stays a single
            // argument.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(Configuration.ApplicationInstallPath, exe) + "\" " + arguments);
            start.UseShellExecute = false;
            using (Process process = Process.Start(start))
            {
                Assert.True(process.WaitForExit(60000), exe + " did not end");
                Assert.Equal(0, process.ExitCode);
            }
        }
    }
}
