/*
 * Holds the scheduled tasks, keyed by task ID, and keeps them in ScheduledTasks.xml in the install
 * folder, so the scheduler UI, the runner and the podcast app share them. It loads the file on
 * first use. A task ID is "Task" followed by the task number, so every process turns a number
 * into the same ID. Setting a task to the device registers a user notification that starts the
 * runner with the task ID at the next start time; the notification's handle is kept in the task's
 * Event.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Microsoft.WindowsMobile.Status;
using OpenNETCF.Win32.Notify;
using symenia.Mobile.BeyondScheduler.Core.Objects.Operations;

namespace symenia.Mobile.BeyondScheduler.Core.Objects
{
    public static class TaskRepository
    {
        private const string TaskIDPrefix = "Task";
        private static Dictionary<string, ScheduledTask> m_Tasks;
        private static DateTime m_FileTime;
        private static int m_LastTaskNumber;

        private static Dictionary<string, ScheduledTask> Tasks
        {
            get
            {
                return m_Tasks ?? LoadRepository();
            }
        }

        /// <summary>
        /// A new instance of each operation the scheduler offers, one for each choice (On and Off
        /// of the switches).
        /// </summary>
        public static List<OperationBase> GetAvailableOperations()
        {
            return new List<OperationBase>(new OperationBase[]
                {
                    new OperationStartBeyondPodUpdate(),
                    new OperationStartApplication(),
                    new OperationWiFi(OperationWiFi.WiFiAction.On),
                    new OperationWiFi(OperationWiFi.WiFiAction.Off),
                    new OperationFlightMode(OperationFlightMode.FMAction.On),
                    new OperationFlightMode(OperationFlightMode.FMAction.Off)
                });
        }

        public static string GenerateUniqueTaskID()
        {
            foreach (string id in Tasks.Keys)
                m_LastTaskNumber = Math.Max(m_LastTaskNumber, GetTaskNumberFromID(id));
            return GetTaskIDFromNumber(++m_LastTaskNumber);
        }

        /// <summary>
        /// The number in a task ID, or -1 when the ID holds none.
        /// </summary>
        public static int GetTaskNumberFromID(string id)
        {
            int number;
            if (id != null && id.StartsWith(TaskIDPrefix) && int.TryParse(id.Substring(TaskIDPrefix.Length), NumberStyles.None, CultureInfo.InvariantCulture, out number))
                return number;
            return -1;
        }

        public static string GetTaskIDFromNumber(int number)
        {
            return TaskIDPrefix + number.ToString(CultureInfo.InvariantCulture);
        }

        public static ScheduledTask GetTaskById(string id)
        {
            ScheduledTask task;
            if (id != null && Tasks.TryGetValue(id, out task))
                return task;
            return null;
        }

        /// <summary>
        /// All tasks, the next to start first.
        /// </summary>
        public static ScheduledTaskList GetAllTasks()
        {
            ScheduledTaskList list = new ScheduledTaskList();
            list.AddRange(Tasks.Values);
            list.Sort(ScheduledTask.Compare);
            return list;
        }

        public static ScheduledTaskList GetTasksByOperationType(Type operationType)
        {
            ScheduledTaskList list = new ScheduledTaskList();
            foreach (ScheduledTask task in GetAllTasks())
                if (task.Operation != null && task.Operation.GetType() == operationType)
                    list.Add(task);
            return list;
        }

        public static void RegisterTask(ScheduledTask task)
        {
            Tasks[task.TaskID] = task;
        }

        /// <summary>
        /// Removes the task and its notification from the device.
        /// </summary>
        public static void UnregisterTask(ScheduledTask task)
        {
            DeleteScheduledTaskFromDevice(task);
            Tasks.Remove(task.TaskID);
        }

        /// <summary>
        /// Registers a notification that starts the runner for the task at its next start time.
        /// A task with no future start time gets none (its handle is 0).
        /// </summary>
        public static void SetScheduledTaskToDevice(ScheduledTask task)
        {
            UserNotificationTrigger trigger = task.Event.GetNotificationTrigger(task.TaskID);
            if (trigger == null)
            {
                task.Event.EventHandle = 0;
                CoreHelper.WriteLogEntry(string.Format("Task {0} has no future start time and was not scheduled.", task.TaskID));
                return;
            }
            task.Event.EventHandle = Notify.SetUserNotification(trigger);
            CoreHelper.WriteLogEntry(string.Format("Task {0} scheduled for {1}", task.TaskID, trigger.StartTime));
        }

        public static void DeleteScheduledTaskFromDevice(ScheduledTask task)
        {
            if (task.Event.ExistOnDevice)
                Notify.ClearUserNotification(task.Event.EventHandle);
            task.Event.EventHandle = 0;
        }

        /// <summary>
        /// Runs the task with the given ID when its conditions allow, then schedules its next
        /// occurrence. Returns false when no task has that ID.
        /// </summary>
        public static bool ExecuteTaskFor(string arg)
        {
            ScheduledTask task = GetTaskById(arg);
            if (task == null)
                return false;

            if (task.CheckIfCanExecute())
            {
                CoreHelper.WriteLogEntry(string.Format("Executing task {0}", task));
                task.Operation.Execute();
                CoreHelper.WriteLogEntry(string.Format("Task {0} executed.", task.TaskID));
            }
            if (task.Active)
            {
                DeleteScheduledTaskFromDevice(task);
                SetScheduledTaskToDevice(task);
            }
            SaveRepository();
            return true;
        }

        /// <summary>
        /// True when another process saved the file after this one loaded or saved it.
        /// </summary>
        public static bool WasRepositoryModifiedExternally()
        {
            if (m_Tasks == null || !File.Exists(Configuration.RepositoryFilePath))
                return false;
            return File.GetLastWriteTimeUtc(Configuration.RepositoryFilePath) != m_FileTime;
        }

        public static void SaveRepository()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("ScheduledTasks");
            doc.AppendChild(root);
            foreach (ScheduledTask task in Tasks.Values)
            {
                XmlElement taskNode = doc.CreateElement("Task");
                taskNode.SetAttribute("ID", task.TaskID);
                taskNode.SetAttribute("Active", task.Active.ToString());
                taskNode.SetAttribute("MinBatteryLevelRequired", task.MinBatteryLevelRequired.ToString());

                XmlElement eventNode = doc.CreateElement("Event");
                DateTime? start = task.Event.UnadjustedStartTime;
                eventNode.SetAttribute("StartTime", start.HasValue ? start.Value.ToString("s", CultureInfo.InvariantCulture) : string.Empty);
                eventNode.SetAttribute("RecurrenceInterval", task.Event.RecurrenceInterval.ToString(CultureInfo.InvariantCulture));
                eventNode.SetAttribute("RecurrencePeriod", task.Event.RecurrencePeriod.ToString());
                eventNode.SetAttribute("EventHandle", task.Event.EventHandle.ToString(CultureInfo.InvariantCulture));
                taskNode.AppendChild(eventNode);

                XmlElement operationNode = doc.CreateElement("Operation");
                operationNode.SetAttribute("Type", task.Operation.OperationTypeID.ToString());
                operationNode.InnerText = task.Operation.SerializedData;
                taskNode.AppendChild(operationNode);

                root.AppendChild(taskNode);
            }
            // Written aside and moved over the old file, so another process never reads it half written.
            string tempPath = Configuration.RepositoryFilePath + ".tmp";
            doc.Save(tempPath);
            if (File.Exists(Configuration.RepositoryFilePath))
                File.Replace(tempPath, Configuration.RepositoryFilePath, null);
            else
                File.Move(tempPath, Configuration.RepositoryFilePath);
            m_FileTime = File.GetLastWriteTimeUtc(Configuration.RepositoryFilePath);
        }

        /// <summary>
        /// Loads the tasks and keeps them; after a failed load it keeps none, so the next use
        /// reads the file again.
        /// </summary>
        private static Dictionary<string, ScheduledTask> LoadRepository()
        {
            Dictionary<string, ScheduledTask> tasks = m_Tasks = new Dictionary<string, ScheduledTask>();
            string path = Configuration.RepositoryFilePath;
            if (!File.Exists(path))
                return tasks;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                m_FileTime = File.GetLastWriteTimeUtc(path);
                foreach (XmlElement taskNode in doc.DocumentElement.SelectNodes("Task"))
                {
                    XmlElement eventNode = (XmlElement)taskNode.SelectSingleNode("Event");
                    XmlElement operationNode = (XmlElement)taskNode.SelectSingleNode("Operation");
                    OperationBase operation = CreateOperation(new Guid(operationNode.GetAttribute("Type")), operationNode.InnerText);
                    if (operation == null)
                        continue;

                    string start = eventNode.GetAttribute("StartTime");
                    Event evnt = new Event(string.IsNullOrEmpty(start) ? (DateTime?)null : DateTime.Parse(start, CultureInfo.InvariantCulture),
                                           int.Parse(eventNode.GetAttribute("RecurrenceInterval"), CultureInfo.InvariantCulture),
                                           TimeSpan.Parse(eventNode.GetAttribute("RecurrencePeriod")));
                    evnt.EventHandle = int.Parse(eventNode.GetAttribute("EventHandle"), CultureInfo.InvariantCulture);

                    ScheduledTask task = new ScheduledTask(taskNode.GetAttribute("ID"));
                    task.Event = evnt;
                    task.Operation = operation;
                    task.Active = bool.Parse(taskNode.GetAttribute("Active"));
                    task.MinBatteryLevelRequired = (BatteryLevel)Enum.Parse(typeof(BatteryLevel), taskNode.GetAttribute("MinBatteryLevelRequired"));
                    tasks[task.TaskID] = task;
                }
            }
            catch (Exception ex)
            {
                CoreHelper.WriteLogEntry("Unable to load the scheduled tasks! Reason: " + ex.Message);
                m_Tasks = null;
            }
            return tasks;
        }

        private static OperationBase CreateOperation(Guid type, string data)
        {
            foreach (OperationBase operation in GetAvailableOperations())
                if (operation.OperationTypeID == type)
                    return operation.CreateInstance(data);
            CoreHelper.WriteLogEntry("Unknown operation type: " + type);
            return null;
        }
    }
}
