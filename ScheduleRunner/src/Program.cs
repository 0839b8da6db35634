/*
 * Runs one scheduled pass: logs the first command-line argument with battery strength and state,
 * passes that argument to TaskRepository.ExecuteTaskFor, then logs completion.
 */
using symenia.Mobile.BeyondScheduler.Core.Objects;
using Microsoft.WindowsMobile.Status;
using symenia.Mobile.BeyondScheduler.Core;

namespace symenia.Mobile.BeyondScheduler.Runner
{
    class Program
    {
        static void Main(string[] args)
        {
            // Only args[0] is used, and any further arguments are ignored.
            if (args.Length > 0)
            {
                CoreHelper.WriteLogEntry(" ");
                CoreHelper.WriteLogEntry(string.Format("Starting scheduled run for: {0}. Battery Level: {1} ({2})", args[0], SystemState.PowerBatteryStrength, SystemState.PowerBatteryState));
                OnScheduledRun(args[0]);
                CoreHelper.WriteLogEntry("Scheduled run completed!");
            }
            else
                CoreHelper.WriteLogEntry("Scheduler was started with no command line parameters!");
        }

        private static void OnScheduledRun(string arg)
        {
            // A false result is logged as nothing to do, and Main still logs completion
            // afterwards.
            if (!TaskRepository.ExecuteTaskFor(arg))
                CoreHelper.WriteLogEntry("Nothing to do!");
        }
    }
}
