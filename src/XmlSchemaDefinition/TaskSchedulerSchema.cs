/*
 * Types that XmlSerializer maps to a Task Scheduler task definition: taskType is the root Task
 * element, and the other XmlType-marked types are elements nested under it, all in the one task
 * namespace. XmlSerializer writes each type's child elements in declaration order, so moving a
 * property changes the element order of the output. A value-typed member (bool, int, byte,
 * DateTime, enum) is always written, while a null reference member is left out, which is how
 * optional parts such as unset weekdays drop out of the document.
 */
using System;
using System.Xml.Serialization;

namespace Torritix.SupportAssist.Client.XmlSchemaDefinition.Generated
{
    // Classes of Microsoft's Task Scheduler schema (http://schemas.microsoft.com/windows/2004/02/mit/task),
    // with only the members that the auto-update task sets; elements are declared in the schema's order.

    internal static class TaskSchema
    {
        /// <summary>
        /// Every XmlType and the XmlRoot here name this constant, so all elements of a serialized
        /// task share it, and changing it moves the whole document to another namespace.
        /// </summary>
        public const string Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task";
    }

    [XmlType(Namespace = TaskSchema.Namespace)]
    [XmlRoot("Task", Namespace = TaskSchema.Namespace, IsNullable = false)]
    public class taskType
    {
        public registrationInfoType RegistrationInfo { get; set; }
        public triggersType Triggers { get; set; }
        public settingsType Settings { get; set; }
        public principalsType Principals { get; set; }
        public actionsType Actions { get; set; }

        /// <summary>
        /// Schema version 1.2, the first that knows RunLevel.
        /// </summary>
        [XmlAttribute]
        public string version { get; set; } = "1.2";
    }

    [XmlType(Namespace = TaskSchema.Namespace)]
    public class registrationInfoType
    {
        /// <summary>
        /// Written in xs:dateTime form that keeps the value's Kind: a Utc value ends in Z, a Local
        /// one carries its offset, and an Unspecified one has neither.
        /// </summary>
        public DateTime Date { get; set; }
        public string Author { get; set; }
        public string Description { get; set; }
    }

    [XmlType(Namespace = TaskSchema.Namespace)]
    public class triggersType
    {
        /// <summary>
        /// Flattens the array: each calendarTriggerType item becomes a CalendarTrigger element
        /// directly inside Triggers, with no Items wrapper element.
        /// </summary>
        [XmlElement("CalendarTrigger", typeof(calendarTriggerType))]
        public triggerBaseType[] Items { get; set; }
    }

    [XmlType(Namespace = TaskSchema.Namespace)]
    [XmlInclude(typeof(calendarTriggerType))]
    public abstract class triggerBaseType
    {
        public bool Enabled { get; set; }
        public DateTime StartBoundary { get; set; }
    }

    [XmlType(Namespace = TaskSchema.Namespace)]
    public class calendarTriggerType : triggerBaseType
    {
        /// <summary>
        /// Only a weeklyScheduleType value maps to ScheduleByWeek; null leaves the trigger with no
        /// schedule element.
        /// </summary>
        [XmlElement("ScheduleByWeek", typeof(weeklyScheduleType))]
        public object Item { get; set; }
    }

    [XmlType(Namespace = TaskSchema.Namespace)]
    public class weeklyScheduleType
    {
        public byte WeeksInterval { get; set; }
        public daysOfWeekType DaysOfWeek { get; set; }
    }

    /// <summary>
    /// A day is set when its element is present; its value carries no meaning.
    /// </summary>
    [XmlType(Namespace = TaskSchema.Namespace)]
    public class daysOfWeekType
    {
        /// <summary>
        /// For example, non-null Monday and Friday with the other days null give a DaysOfWeek
        /// holding only those two elements.
        /// </summary>
        public object Sunday { get; set; }
        public object Monday { get; set; }
        public object Tuesday { get; set; }
        public object Wednesday { get; set; }
        public object Thursday { get; set; }
        public object Friday { get; set; }
        public object Saturday { get; set; }
    }

    [XmlType(Namespace = TaskSchema.Namespace)]
    public class settingsType
    {
        public bool AllowStartOnDemand { get; set; }
        public bool DisallowStartIfOnBatteries { get; set; }
        public bool StopIfGoingOnBatteries { get; set; }
        public bool AllowHardTerminate { get; set; }
        public bool StartWhenAvailable { get; set; }
        public bool RunOnlyIfNetworkAvailable { get; set; }
        public bool WakeToRun { get; set; }
        public bool Enabled { get; set; }
        public bool Hidden { get; set; }
        public idleSettingsType IdleSettings { get; set; }
        /// <summary>
        /// Kept as text, so an xs:duration value such as PT72H is written exactly as given.
        /// </summary>
        public string ExecutionTimeLimit { get; set; }
        public int Priority { get; set; }
        public bool RunOnlyIfIdle { get; set; }
    }

    [XmlType(Namespace = TaskSchema.Namespace)]
    public class idleSettingsType
    {
        public string Duration { get; set; }
        public bool StopOnIdleEnd { get; set; }
        public bool RestartOnIdle { get; set; }
    }

    [XmlType(Namespace = TaskSchema.Namespace)]
    public class principalsType
    {
        public principalType Principal { get; set; }
    }

    [XmlType(Namespace = TaskSchema.Namespace)]
    public class principalType
    {
        public logonType LogonType { get; set; }
        public string GroupId { get; set; }
        public runLevelType RunLevel { get; set; }

        /// <summary>
        /// actionsType.Context refers to this id through IDREF, so the two strings have to match
        /// for the actions to run under this principal.
        /// </summary>
        [XmlAttribute(DataType = "ID")]
        public string id { get; set; }
    }

    /// <summary>
    /// Enum values are written by member name, so the only value this type can put in the XML is
    /// InteractiveToken, as HighestAvailable is for runLevelType.
    /// </summary>
    [XmlType(Namespace = TaskSchema.Namespace)]
    public enum logonType
    {
        InteractiveToken
    }

    [XmlType(Namespace = TaskSchema.Namespace)]
    public enum runLevelType
    {
        HighestAvailable
    }

    [XmlType(Namespace = TaskSchema.Namespace)]
    public class actionsType
    {
        /// <summary>
        /// Repeated Exec elements directly under Actions, one per array item; a null array writes
        /// none.
        /// </summary>
        [XmlElement("Exec")]
        public execType[] Exec { get; set; }

        [XmlAttribute(DataType = "IDREF")]
        public string Context { get; set; }
    }

    [XmlType(Namespace = TaskSchema.Namespace)]
    public class execType
    {
        public string Command { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
    }
}
