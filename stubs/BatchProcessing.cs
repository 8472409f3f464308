// Stand-in of the Welririx host: the batch manager's schedule of a task.
namespace Welririx.Core.BatchProcessing
{
	using System;

	public enum TimeScheduleType { Once }

	public enum WeekOfMonth { FirstWeek }

	public class Schedule
	{
		public Schedule()
		{
			Server = new BatchServer();
			Task = new BatchTask();
			TimeSchedule = new TimeSchedule();
		}

		public BatchServer Server { get; private set; }
		public BatchTask Task { get; private set; }
		public TimeSchedule TimeSchedule { get; private set; }
	}

	public class BatchServer
	{
		public int ServerKey { get; set; }
	}

	public class BatchTask
	{
		public string TaskName { get; set; }
		public string TaskType { get; set; }
		public string Moniker { get; set; }
	}

	public class TimeSchedule
	{
		public DateTime StartingDate { get; set; }
		public TimeScheduleType ScheduleType { get; set; }
		public WeekOfMonth WeekOfMonth { get; set; }
	}
}
