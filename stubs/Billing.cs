// Stand-in of the Welririx host: the Billing business components that the Journal Setup
// screens create by moniker, on the stand-in database, and the journal run viewer.
namespace Welririx.Billing
{
	using System;
	using System.Collections;
	using System.Data;
	using System.Globalization;
	using Welririx.Core;
	using Welririx.Core.BatchProcessing;
	using Welririx.Core.Collections;
	using Welririx.UI.Web;

	public enum TransactionDesignator { Account, BudgetBillingSettle, Deposit, Discount, Interest, Overpay, PaymentResolution, Penalty, PenaltyInterest, Principal, Surcharge }

	public enum TransactionType { Adjustment, Apply, Charge, Credit, DropBalance, Payment, PaymentAdjustment, Refund, Resolution, Round, Transfer, Rebate, Reallocate }

	public interface IJournalSetup : IComponent
	{
		int JournalSetupKey { get; set; }
		TransactionDesignator TransactionDesignator { get; }
		TransactionType TransactionType { get; }
		IEventHandler DebitBudgetNumberFormula { get; }
		IEventHandler CreditBudgetNumberFormula { get; }
		Result Load();
		Result LoadByKey();
		Result Clear();
		Result Update();
		Result BeginTransaction(string name);
		Result CommitTransaction(string name);
		Result RollBackTransaction(string name);
	}

	public interface IJournalSetupCollection : IComponent, IEnumerable
	{
		int Count { get; }
		Result Load();
		Result Load(bool refresh);
	}

	public interface IJournalRunSetup : IComponent
	{
		int JournalRunSetupKey { get; set; }
		bool IsLoaded { get; }
		bool IsJournalsEnabled { get; set; }
		int NumberOfTransactionsPerCommit { get; set; }
		Result Load();
		Result LoadByKey();
		Result Add();
		Result Update();
	}

	public interface IJournalRun : IComponent
	{
		int JournalRunKey { get; }
		int InitiatedBy { get; set; }
		DateTime InitiatedDateTime { get; set; }
		int AverageTransactionsPerMinute { get; set; }
		DateTime StartOfRunDateTime { get; set; }
		int CommitNumber { get; set; }
		string IsProcessing { get; }
		Schedule Schedule { get; }
		Result GetBillingBatchManagerConfigInfo(string node, ref Hashtable values);
		Result ScheduleJournalRun(bool enable);
	}

	public interface IJournalRunCollection : IEnumerable
	{
		Result Load();
	}

	/// <summary>
	/// The journal setup of one transaction designator and type; its debit and credit
	/// budget-number formulas are event handlers loaded with it.
	/// </summary>
	public class JournalSetup : BusinessComponent, IJournalSetup
	{
		private readonly Welririx.Core.EventHandler debit = new Welririx.Core.EventHandler();
		private readonly Welririx.Core.EventHandler credit = new Welririx.Core.EventHandler();

		public JournalSetup() : base("JournalSetup", "JournalSetupKey")
		{
		}

		public int JournalSetupKey
		{
			get { return Key; }
			set { Key = value; }
		}

		public TransactionDesignator TransactionDesignator
		{
			get { return (TransactionDesignator)Enum.Parse(typeof(TransactionDesignator), Converter.CastToString(this["TransactionDesignator"])); }
		}

		public TransactionType TransactionType
		{
			get { return (TransactionType)Enum.Parse(typeof(TransactionType), Converter.CastToString(this["TransactionType"])); }
		}

		public IEventHandler DebitBudgetNumberFormula
		{
			get { return debit; }
		}

		public IEventHandler CreditBudgetNumberFormula
		{
			get { return credit; }
		}

		protected override void Store()
		{
			this["DebitFormulaKey"] = debit.HandlerKey;
			this["CreditFormulaKey"] = credit.HandlerKey;
		}

		protected override Result Loaded()
		{
			debit.HandlerKey = Converter.CastToInt(this["DebitFormulaKey"]);
			debit.Load();
			credit.HandlerKey = Converter.CastToInt(this["CreditFormulaKey"]);
			credit.Load();
			return Result.Success;
		}
	}

	public class JournalSetupCollection : ComponentCollection, IJournalSetupCollection
	{
		public Result Load()
		{
			return Fill("JournalSetup", delegate(DataRow row)
			{
				JournalSetup setup = new JournalSetup();
				setup.JournalSetupKey = Converter.CastToInt(row["JournalSetupKey"]);
				return setup;
			});
		}

		public Result Load(bool refresh)
		{
			return Load();
		}
	}

	public class JournalRunSetup : BusinessComponent, IJournalRunSetup
	{
		public JournalRunSetup() : base("JournalRunSetup", "JournalRunSetupKey")
		{
		}

		public int JournalRunSetupKey
		{
			get { return Key; }
			set { Key = value; }
		}

		public bool IsJournalsEnabled
		{
			get { return Converter.CastToString(this["IsJournalsEnabled"]).Equals(bool.TrueString); }
			set { this["IsJournalsEnabled"] = value; }
		}

		public int NumberOfTransactionsPerCommit
		{
			get { return Converter.CastToInt(this["NumberOfTransactionsPerCommit"]); }
			set { this["NumberOfTransactionsPerCommit"] = value; }
		}
	}

	/// <summary>
	/// A journal run for the batch manager: a JournalRun row with its schedule.
	/// </summary>
	public class JournalRun : BusinessComponent, IJournalRun
	{
		private readonly Schedule schedule = new Schedule();

		public JournalRun() : base("JournalRun", "JournalRunKey")
		{
		}

		public int JournalRunKey
		{
			get { return Key; }
			set { Key = value; }
		}

		public int InitiatedBy { get; set; }
		public DateTime InitiatedDateTime { get; set; }
		public int AverageTransactionsPerMinute { get; set; }
		public DateTime StartOfRunDateTime { get; set; }
		public int CommitNumber { get; set; }

		public string IsProcessing
		{
			get { return Converter.CastToString(this["IsProcessing"]); }
		}

		public Schedule Schedule
		{
			get { return schedule; }
		}

		/// <summary>
		/// Copies the values of the batch manager's settings node into the table.
		/// </summary>
		public Result GetBillingBatchManagerConfigInfo(string node, ref Hashtable values)
		{
			DataTable settings = ServerApplication.Database.Tables[node];
			if (settings == null || settings.Rows.Count == 0)
				return new Result(this, 0, ResultSeverity.Error, "The batch manager has no settings " + node);
			foreach (DataColumn column in settings.Columns)
				values[column.ColumnName] = settings.Rows[0][column];
			return Result.Success;
		}

		/// <summary>
		/// Adds the run; enabling journals also marks run setup 1000 enabled.
		/// </summary>
		public Result ScheduleJournalRun(bool enable)
		{
			Result result = Add();
			if (enable && result.IsSuccess)
			{
				JournalRunSetup setup = new JournalRunSetup();
				setup.JournalRunSetupKey = 1000;
				result += setup.Load();
				setup.IsJournalsEnabled = true;
				result += setup.Update();
			}
			return result;
		}

		protected override void Store()
		{
			this["InitiatedBy"] = InitiatedBy;
			this["InitiatedDateTime"] = InitiatedDateTime;
			this["AverageTransactionsPerMinute"] = AverageTransactionsPerMinute;
			this["StartOfRunDateTime"] = StartOfRunDateTime;
			this["CommitNumber"] = CommitNumber;
			this["ServerKey"] = schedule.Server.ServerKey;
			this["TaskName"] = schedule.Task.TaskName;
			this["TaskType"] = schedule.Task.TaskType;
			this["TaskMoniker"] = schedule.Task.Moniker;
			this["StartingDate"] = schedule.TimeSchedule.StartingDate;
			this["ScheduleType"] = schedule.TimeSchedule.ScheduleType;
			this["WeekOfMonth"] = schedule.TimeSchedule.WeekOfMonth;
		}

		protected override Result Loaded()
		{
			schedule.TimeSchedule.StartingDate = Convert.ToDateTime(this["StartingDate"], CultureInfo.InvariantCulture);
			return Result.Success;
		}
	}

	/// <summary>
	/// The journal run viewer: a modal titled with the run's key and start time.
	/// </summary>
	public class JournalRunInfoviewerApplet : ChildVisualApplet
	{
		protected override string PageUrl
		{
			get { return PagePath + "/JournalRunInfoviewer.aspx"; }
		}

		public Result InitView(int journalRunKey)
		{
			JournalRun run = new JournalRun();
			run.JournalRunKey = journalRunKey;
			Result result = run.Load();
			result += OpenModalWindow(PageUrl, 600, 400, "Journal Run " + journalRunKey + " starting " + run.Schedule.TimeSchedule.StartingDate);
			return result;
		}

		public Result OnCloseRule()
		{
			return CloseModalView();
		}
	}
}
