using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.BootStrapper.Contracts;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.Contracts;
using Torritix.SupportAssist.Client.XmlSchemaDefinition.Generated;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Torritix.SupportAssist.Client.Plugin.BootStrapper
{
    /// <summary>
    /// Provides Auto Update Task Scheduler Service
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class AutoUpdateTaskScheduler : IAutoUpdateTaskScheduler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AutoUpdateTaskScheduler"/> class  
        /// <param name="pluginResolver">plugin resolver to help to access internal DCF Plugins </param>
        /// <param name="launcher">helps to launch UI and processes.</param>
        /// </summary>
        public AutoUpdateTaskScheduler(IPluginResolver pluginResolver, IServiceWindowLauncher launcher)
        {
            _pluginResolver = pluginResolver;
            _launcher = launcher;
        }

        #region PRIVATE MEMBERS

        private readonly ILogger _logger = LogManager.GetLogger(typeof(AutoUpdateTaskScheduler));

        private readonly IServiceWindowLauncher _launcher;

        /// <summary>
        /// Identifies the task author.
        /// </summary>
        private const string TaskAuthor = "Torritix, Inc.";

        /// <summary>
        /// Identifies the desc.
        /// </summary>
        private const string TaskDescription = "Torritix SupportAssistAgent Auto Update Task Scheduler";

        /// <summary>
        /// Identifies the exe param.
        /// </summary>
        private const string TaskExecutableParam = "AutoUpdate";

        /// <summary>
        /// Identifies the task name.
        /// </summary>
        private const string AutoUpdateScheduledTaskName = "Torritix SupportAssistAgent AutoUpdate";

        /// <summary>
        /// Holds the reference for plugin resolver service
        /// </summary>
        private readonly IPluginResolver _pluginResolver;

        /// <summary>
        /// Gets the ICentralDataStore plugin from DCF plugin configuration.
        /// </summary>
        public ICentralDataStore CentralDataStore
        {
            get
            {
                // The plugin is resolved on every access, and the result is null if the resolved
                // plugin is not an ICentralDataStore.
                return _pluginResolver.GetInternalPlugin(BootStrapper._agent, typeof(ICentralDataStore)) as ICentralDataStore;
            }
        }

        #endregion

        #region INTERFACE IMPLEMETATION METHODS

        /// <summary>
        /// Create a task using Task Service
        /// </summary>
        /// <param name="installBinDir">the install bin directory path</param>
        public void CreateAutoUpdateTaskSchedule(string installBinDir)
        {
            _logger.Debug("Autoupdate Task Creation");
            // The public entry point only logs and delegates, so all error handling happens in the
            // private method.
            CreateRandomizeAutoUpdateTaskSchedule(installBinDir);
        }

        #endregion

        /// <summary>
        /// Create a randomized auto update task schedule using Microsoft Task Scheduler
        /// </summary>
        /// <param name="installBinDir">Install bin directory to create task</param>
        private void CreateRandomizeAutoUpdateTaskSchedule(string installBinDir)
        {
            _logger.Debug("CreateRandomizeAutoUpdateTaskSchedule() method called");

            try
            {
                // create task data to be inserted into task xml
                taskType task = CreateTaskData(installBinDir);

                // Create file path for task xml
                string taskXmlFile = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine);

                // An unset or empty TEMP falls back to TMP. If both are missing, Path.Combine
                // throws on null and the outer catch logs it, so no task is created.
                if (string.IsNullOrEmpty(taskXmlFile))
                {
                    taskXmlFile = Environment.GetEnvironmentVariable("TMP", EnvironmentVariableTarget.Machine);
                }

                // A new, unguessable name in the shared folder, so no other user can create or
                // replace the file before SCHTASKS reads it.
                taskXmlFile = Path.Combine(taskXmlFile, $"AutoUpdateScheduler-{Guid.NewGuid():N}.xml");

                // This always returns true. A failure to write the file surfaces as an exception
                // caught below, never as false.
                bool isSchedulerXmlCreated = CreateAutoUpdateSchedulerXmlFile(task, taskXmlFile);

                if (isSchedulerXmlCreated)
                {
                    // create arguments to run scheduler task tool with xml file
                    string schedulerToolArgs = $"/Create /XML \"{taskXmlFile}\" /TN \"{AutoUpdateScheduledTaskName}\"";

                    // start scheduler task tool at given path
                    var result = _launcher.StartProcess(Path.Combine(Environment.SystemDirectory, "SCHTASKS.exe"), schedulerToolArgs, true) == 0 ? "Success" : "Failed";

                    _logger.Info("Creation of Auto Update Workflow Task Status " + result);
                    File.Delete(taskXmlFile);
                }
            }
            catch (Exception exception)
            {
                // Every failure in building, writing or registering the task is logged here and
                // not rethrown, so the caller gets no signal that creation failed.
                _logger.Error("Error at CreateRandomizeAutoUpdateTaskSchedule at " + exception.StackTrace + " , Message " + exception.Message);
            }
        }

        /// <summary>
        /// Create required task data which can be used to create scheduler task
        /// </summary>
        /// <param name="installDir">Install directory </param>
        /// <returns>Task data</returns>
        private taskType CreateTaskData(string installDir)
        {
            DateTime schedulerTaskStartDate = GetAutoUpdateTaskStartDate();
            taskType task = new taskType()
            {
                RegistrationInfo = new registrationInfoType()
                {
                    Author = TaskAuthor,
                    Date = DateTime.Now,
                    Description = TaskDescription
                },
                Triggers = new triggersType()
                {
                    Items = new triggerBaseType[]
                    {
                        new calendarTriggerType()
                        {
                            Enabled = true,
                            StartBoundary = schedulerTaskStartDate,
                            Item = new weeklyScheduleType()
                            {
                                DaysOfWeek = GetAutoUpdateScheduledDay(schedulerTaskStartDate),
                                WeeksInterval = 1
                            }
                        }
                    }
                },
                Settings = new settingsType()
                {
                    DisallowStartIfOnBatteries = false,
                    StopIfGoingOnBatteries = false,
                    AllowHardTerminate = true,
                    StartWhenAvailable = true,
                    RunOnlyIfNetworkAvailable = false,
                    AllowStartOnDemand = true,
                    Enabled = true,
                    Hidden = false,
                    RunOnlyIfIdle = false,
                    WakeToRun = false,
                    ExecutionTimeLimit = "PT72H",
                    Priority = 4,
                    IdleSettings = new idleSettingsType()
                    {
                        Duration = "PT0S",
                        StopOnIdleEnd = false,
                        RestartOnIdle = false
                    }
                },
                Principals = new principalsType()
                {
                    Principal = new principalType
                    {
                        id = "Author",
                        RunLevel = runLevelType.HighestAvailable,
                        GroupId = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).ToString(),
                        LogonType = logonType.InteractiveToken
                    }
                }
            };

            execType execTask = new execType()
            {
                Command = FolderPath.GetExecutableFilePath(EFeaurePath.AutoUpdate, installDir),
                Arguments = TaskExecutableParam,
                WorkingDirectory = installDir
            };

            task.Actions = new actionsType()
            {
                Context = "Author",
                Exec = new execType[]{ execTask }
            };
            return task;
        }

        /// <summary>
        /// Creates an xml file with auto update task definition 
        /// </summary>
        /// <param name="task">Random generated task data with trigger date</param>
        /// <param name="autoUpdateSchedulerXmlFile">Already generated xml file path which has to replace with the values provided in task paramter</param>
        /// <returns>boolean for conformation of the scheduler task xml creation</returns>
        private static bool CreateAutoUpdateSchedulerXmlFile(taskType task, string autoUpdateSchedulerXmlFile)
        {
            // Delete the xml file if exist 
            if (File.Exists(autoUpdateSchedulerXmlFile))
            {
                File.Delete(autoUpdateSchedulerXmlFile);
            }

            // Create xml serializer and seriarize the xml tags 
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(taskType));
            // The file is written as UTF-16 and, with Encoding.Unicode, starts with a byte-order
            // mark. This matches the encoding the serializer declares in the XML header.
            using (TextWriter writer = new StreamWriter(new FileStream(autoUpdateSchedulerXmlFile, FileMode.CreateNew), Encoding.Unicode))
            {
                xmlSerializer.Serialize(writer, task);
            }

            return true;
        }

        /// <summary>
        /// Calculates and provides the start date for auto update task schedule
        /// </summary>
        /// <returns>Useful datetime for schedule trigger at task creation</returns>
        private static DateTime GetAutoUpdateTaskStartDate()
        {
            // Get date value in next 7 days
            DateTime taskStartDate = DateTime.Now.AddDays(RandomNumberGenerator.GetInt32(1, 7));
            // Get an hour value between 9AM and 9PM for that taskStartDate
            int hours = RandomNumberGenerator.GetInt32(9, 21);

            // Only the hour is replaced. Minute and second carry over from the current time, so a
            // run at 14:37:12 that draws hour 11 starts at 11:37:12 on the chosen day.
            taskStartDate = new DateTime(taskStartDate.Year, taskStartDate.Month, taskStartDate.Day, hours, taskStartDate.Minute, taskStartDate.Second);

            return taskStartDate;
        }

        /// <summary>
        /// Provides the scheduled day for auto update task schedule
        /// </summary>
        /// <returns>Day where the task should be scheduled</returns>
        private daysOfWeekType GetAutoUpdateScheduledDay(DateTime taskStartDate)
        {
            try
            {
                _logger.Debug("start executing GetAutoUpdateScheduledDay");

                // The day elements on daysOfWeekType are typed as object. Any non-null instance
                // marks that day as set, and the value itself carries no meaning.
                object dateValue = new object();

                // DayOfWeek has exactly seven values, so Saturday is the only one that reaches the
                // default branch.
                switch (taskStartDate.DayOfWeek)
                {
                    case DayOfWeek.Sunday:
                        return new daysOfWeekType() { Sunday = dateValue };

                    case DayOfWeek.Monday:
                        return new daysOfWeekType() { Monday = dateValue };

                    case DayOfWeek.Tuesday:
                        return new daysOfWeekType() { Tuesday = dateValue };

                    case DayOfWeek.Wednesday:
                        return new daysOfWeekType() { Wednesday = dateValue };

                    case DayOfWeek.Thursday:
                        return new daysOfWeekType() { Thursday = dateValue };

                    case DayOfWeek.Friday:
                        return new daysOfWeekType() { Friday = dateValue };

                    default:
                        return new daysOfWeekType() { Saturday = dateValue };
                }
            }
            catch (Exception exception)
            {
                _logger.Error("Unexpected error occurred while creating daysofweek " + exception.Message);
            }

            // This is reached only if the switch throws. It falls back to Sunday so the trigger
            // still names one day even if it differs from the start date's weekday.
            return new daysOfWeekType() { Sunday = new object() };
        }
    }
}
