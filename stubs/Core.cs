// Stand-in of the Welririx host: the core types that the Journal Setup screens call
// (results, conversions, the server application, and the business components, which
// work on the stand-in database Database.xml, kept in memory as a DataSet).
namespace Welririx.Core
{
	using System;
	using System.Collections;
	using System.Data;
	using System.Globalization;
	using System.IO;
	using System.Reflection;
	using Welririx.Core.AccessControl;
	using Welririx.Core.Collections;
	using Welririx.Resources;

	public enum ResultSeverity { Success, NoDataFound, Error }

	public class Result
	{
		public Result(object source, long code, ResultSeverity severity, string description)
		{
			Source = source;
			Code = code;
			Severity = severity;
			Description = description ?? "";
		}

		public static Result Success
		{
			get { return new Result(null, 0, ResultSeverity.Success, ""); }
		}

		public object Source { get; private set; }
		public long Code { get; private set; }
		public ResultSeverity Severity { get; private set; }
		public string Description { get; private set; }

		public bool IsSuccess
		{
			get { return Severity < ResultSeverity.Error; }
		}

		public bool IsNoDataFound
		{
			get { return Severity == ResultSeverity.NoDataFound; }
		}

		/// <summary>
		/// Keeps the worst severity (its source and code) and joins both descriptions.
		/// </summary>
		public static Result operator +(Result left, Result right)
		{
			if (right == null)
				return left;
			Result worst = right.Severity > left.Severity ? right : left;
			string description = left.Description.Length == 0 ? right.Description
				: right.Description.Length == 0 ? left.Description : left.Description + "; " + right.Description;
			return new Result(worst.Source, worst.Code, worst.Severity, description);
		}
	}

	public static class Converter
	{
		public static int CastToInt(object value)
		{
			if (value == null || value is DBNull || value.ToString().Trim().Length == 0)
				return 0;
			return Convert.ToInt32(value, CultureInfo.InvariantCulture);
		}

		public static string CastToString(object value)
		{
			return value == null || value is DBNull ? "" : value.ToString();
		}
	}

	public static class NullDefault
	{
		public const string StringDefault = "";
		public static readonly DateTime DateTimeDefault = DateTime.MinValue;
	}

	public interface IComponent
	{
		bool IsDirty();
	}

	public static class ServerApplication
	{
		private static DataSet database;
		private static StringTable strings;
		private static bool probed;

		/// <summary>
		/// The stand-in database; Database.xml beside the program until another is loaded.
		/// </summary>
		public static DataSet Database
		{
			get
			{
				if (database == null)
					LoadDatabase(Path.Combine(AppContext.BaseDirectory, "Database.xml"));
				return database;
			}
			set { database = value; }
		}

		public static StringTable Strings
		{
			get
			{
				if (strings == null)
					strings = new StringTable(Path.Combine(AppContext.BaseDirectory, "Strings.txt"));
				return strings;
			}
		}

		public static void LoadDatabase(string path)
		{
			DataSet dataSet = new DataSet();
			dataSet.ReadXml(path);
			database = dataSet;
		}

		public static DateTime GetDateNow()
		{
			return DateTime.Now;
		}

		public static object NewComponent(string moniker, User user)
		{
			return Activator.CreateInstance(FindType(moniker));
		}

		public static object NewComponent(string moniker, IComponent parent, User user)
		{
			return NewComponent(moniker, user);
		}

		/// <summary>
		/// A moniker is the full type name; the host's plug-ins are the Welririx*.dll beside it.
		/// </summary>
		public static Type FindType(string moniker)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(moniker);
				if (type != null)
					return type;
			}
			if (!probed)
			{
				probed = true;
				foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "Welririx*.dll"))
					Assembly.LoadFrom(file);
				return FindType(moniker);
			}
			throw new TypeLoadException("No component " + moniker);
		}
	}

	/// <summary>
	/// One row of a table of the stand-in database, by its key column. Values are kept as
	/// loaded so that IsDirty and Update can tell what changed.
	/// </summary>
	public abstract class BusinessComponent : IComponent
	{
		private readonly string table;
		private readonly string keyColumn;
		private Hashtable values = new Hashtable();
		private Hashtable loaded = new Hashtable();
		private DataSet snapshot;

		protected BusinessComponent(string table, string keyColumn)
		{
			this.table = table;
			this.keyColumn = keyColumn;
		}

		public bool IsLoaded { get; private set; }

		protected object this[string column]
		{
			get { return values[column]; }
			set { values[column] = value; }
		}

		protected int Key
		{
			get { return Converter.CastToInt(this[keyColumn]); }
			set { this[keyColumn] = value; }
		}

		public static DataTable Table(string name)
		{
			DataSet dataSet = ServerApplication.Database;
			if (!dataSet.Tables.Contains(name))
				dataSet.Tables.Add(name);
			return dataSet.Tables[name];
		}

		protected virtual DataRow FindRow()
		{
			foreach (DataRow row in Table(table).Rows)
			{
				if (Converter.CastToInt(row[keyColumn]) == Key)
					return row;
			}
			return null;
		}

		/// <summary>
		/// Copies members that are not kept as values into the values.
		/// </summary>
		protected virtual void Store()
		{
		}

		/// <summary>
		/// Loads what belongs to the row once it is loaded.
		/// </summary>
		protected virtual Result Loaded()
		{
			return Result.Success;
		}

		public Result Load()
		{
			DataRow row = FindRow();
			object key = this[keyColumn];
			values = new Hashtable();
			loaded = new Hashtable();
			IsLoaded = row != null;
			if (row == null)
			{
				values[keyColumn] = key;
				return new Result(this, 0, ResultSeverity.NoDataFound, table + " " + key + " not found");
			}
			foreach (DataColumn column in row.Table.Columns)
				values[column.ColumnName] = row[column];
			loaded = (Hashtable)values.Clone();
			return Loaded();
		}

		public Result LoadByKey()
		{
			return Load();
		}

		public Result Clear()
		{
			values = new Hashtable();
			loaded = new Hashtable();
			IsLoaded = false;
			return Result.Success;
		}

		public bool IsDirty()
		{
			Store();
			foreach (DictionaryEntry entry in loaded)
			{
				if (Text(entry.Value) != Text(values[entry.Key]))
					return true;
			}
			return false;
		}

		public Result Add()
		{
			Store();
			if (Key == 0)
			{
				int max = 0;
				foreach (DataRow existing in Table(table).Rows)
					max = Math.Max(max, Converter.CastToInt(existing[keyColumn]));
				Key = max + 1;
			}
			DataTable dataTable = Columns();
			DataRow row = dataTable.NewRow();
			Write(row);
			dataTable.Rows.Add(row);
			IsLoaded = true;
			return Result.Success;
		}

		/// <summary>
		/// Fails when the stored row is gone or differs from what was loaded.
		/// </summary>
		public Result Update()
		{
			Store();
			Columns();
			DataRow row = FindRow();
			foreach (DictionaryEntry entry in loaded)
			{
				if (row != null && Text(entry.Value) != Text(row[(string)entry.Key]))
					row = null;
			}
			if (row == null)
				return new Result(this, 0, ResultSeverity.Error, table + " " + Key + " was changed since it was loaded");
			Write(row);
			return Result.Success;
		}

		public Result Delete()
		{
			DataRow row = FindRow();
			if (row == null)
				return new Result(this, 0, ResultSeverity.NoDataFound, table + " " + Key + " not found");
			row.Table.Rows.Remove(row);
			IsLoaded = false;
			return Result.Success;
		}

		public Result BeginTransaction(string name = null)
		{
			snapshot = ServerApplication.Database.Copy();
			return Result.Success;
		}

		public Result CommitTransaction(string name = null)
		{
			snapshot = null;
			return Result.Success;
		}

		public Result RollBackTransaction(string name = null)
		{
			if (snapshot != null)
				ServerApplication.Database = snapshot;
			snapshot = null;
			return Result.Success;
		}

		private DataTable Columns()
		{
			DataTable dataTable = Table(table);
			foreach (string column in values.Keys)
			{
				if (!dataTable.Columns.Contains(column))
					dataTable.Columns.Add(column);
			}
			return dataTable;
		}

		private void Write(DataRow row)
		{
			foreach (DictionaryEntry entry in values)
				row[(string)entry.Key] = Text(entry.Value);
			loaded = (Hashtable)values.Clone();
		}

		private static string Text(object value)
		{
			return value is DBNull ? "" : Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
		}
	}

	public interface IEventHandler : IComponent
	{
		int HandlerKey { get; set; }
		string HandlerDisplayName { get; }
		Result Load();
		Result Clear();
		Result Delete();
		Result BeginTransaction(string name = null);
		Result CommitTransaction(string name = null);
		Result RollBackTransaction(string name = null);
	}

	public interface IEventHandlerCollection : IEnumerable
	{
		Result Load();
	}

	public interface IWelririxEvent : IComponent
	{
		string ProductFamilyName { get; set; }
		string BusinessObjectName { get; set; }
		string Name { get; set; }
		IEventHandlerCollection AssociatedEvents { get; }
		Result Load();
	}

	/// <summary>
	/// A formula: one method (handler) of an event.
	/// </summary>
	public class EventHandler : BusinessComponent, IEventHandler
	{
		public EventHandler() : base("EventHandler", "HandlerKey")
		{
		}

		public int HandlerKey
		{
			get { return Key; }
			set { Key = value; }
		}

		public int EventKey
		{
			get { return Converter.CastToInt(this["EventKey"]); }
			set { this["EventKey"] = value; }
		}

		public string HandlerDisplayName
		{
			get { return Converter.CastToString(this["HandlerDisplayName"]); }
			set { this["HandlerDisplayName"] = value; }
		}
	}

	public class EventHandlerCollection : ComponentCollection, IEventHandlerCollection
	{
		internal int EventKey;

		public Result Load()
		{
			return Fill("EventHandler", delegate(DataRow row)
			{
				if (Converter.CastToInt(row["EventKey"]) != EventKey)
					return null;
				EventHandler handler = new EventHandler();
				handler.HandlerKey = Converter.CastToInt(row["HandlerKey"]);
				return handler;
			});
		}
	}

	/// <summary>
	/// An event of a business component, found by family, component and event name; its
	/// handlers are loaded with it.
	/// </summary>
	public class WelririxEvent : BusinessComponent, IWelririxEvent
	{
		private readonly EventHandlerCollection handlers = new EventHandlerCollection();

		public WelririxEvent() : base("Event", "EventKey")
		{
		}

		public int EventKey
		{
			get { return Key; }
		}

		public string ProductFamilyName
		{
			get { return Converter.CastToString(this["ProductFamilyName"]); }
			set { this["ProductFamilyName"] = value; }
		}

		public string BusinessObjectName
		{
			get { return Converter.CastToString(this["BusinessObjectName"]); }
			set { this["BusinessObjectName"] = value; }
		}

		public string Name
		{
			get { return Converter.CastToString(this["Name"]); }
			set { this["Name"] = value; }
		}

		public IEventHandlerCollection AssociatedEvents
		{
			get { return handlers; }
		}

		protected override DataRow FindRow()
		{
			foreach (DataRow row in Table("Event").Rows)
			{
				if (Converter.CastToString(row["ProductFamilyName"]) == ProductFamilyName
					&& Converter.CastToString(row["BusinessObjectName"]) == BusinessObjectName
					&& Converter.CastToString(row["Name"]) == Name)
					return row;
			}
			return null;
		}

		protected override Result Loaded()
		{
			handlers.EventKey = Key;
			handlers.Load();
			return Result.Success;
		}
	}
}

namespace Welririx.Core.Business
{
	public static class Moniker
	{
		/// <summary>
		/// The part between the first and the last dot: "Billing" of "Welririx.Billing.JournalSetup".
		/// </summary>
		public static string GetFamilyName(string moniker)
		{
			int first = moniker.IndexOf('.');
			int last = moniker.LastIndexOf('.');
			return last > first ? moniker.Substring(first + 1, last - first - 1) : "";
		}

		public static string GetCompName(string moniker)
		{
			return moniker.Substring(moniker.LastIndexOf('.') + 1);
		}
	}
}

namespace Welririx.Core.Collections
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Data;

	/// <summary>
	/// The components of an applet, by the ids it gives them.
	/// </summary>
	public class ComponentList
	{
		private readonly Dictionary<string, IComponent> components = new Dictionary<string, IComponent>();

		public void Add(IComponent component, string id)
		{
			components[id] = component;
		}

		public IComponent GetByID(string id)
		{
			IComponent component;
			components.TryGetValue(id, out component);
			return component;
		}
	}

	/// <summary>
	/// The components made from the rows of a table that a filter keeps, each loaded.
	/// </summary>
	public abstract class ComponentCollection : IComponent, IEnumerable
	{
		private readonly ArrayList items = new ArrayList();

		public int Count
		{
			get { return items.Count; }
		}

		public bool IsDirty()
		{
			return false;
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		protected Result Fill(string table, Func<DataRow, BusinessComponent> make)
		{
			items.Clear();
			foreach (DataRow row in BusinessComponent.Table(table).Rows)
			{
				BusinessComponent component = make(row);
				if (component != null)
				{
					component.Load();
					items.Add(component);
				}
			}
			if (items.Count == 0)
				return new Result(this, 0, ResultSeverity.NoDataFound, "No " + table + " found");
			return Result.Success;
		}
	}
}

namespace Welririx.Core.AccessControl
{
	public class User
	{
		public User(int employee)
		{
			Employee = employee;
		}

		/// <summary>
		/// The key of the user's employee.
		/// </summary>
		public int Employee { get; private set; }
	}
}
