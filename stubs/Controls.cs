// Stand-in of the Welririx host: the web controls that the views and the applets use.
// A control shows what is set on it as a line of the Desktop.
namespace Welririx.UI.Web.Controls
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Data;
	using Welririx.Core;
	using Welririx.UI.Web;

	/// <summary>
	/// A control of a view; a plain one is a placeholder for swapped views.
	/// </summary>
	public class Control
	{
		/// <summary>
		/// The id on the page: the view's id, decorated with the placeholder's in a swapped view.
		/// </summary>
		public string Id { get; internal set; }

		/// <summary>
		/// The id in the view.
		/// </summary>
		public string Name { get; internal set; }

		internal string Parent;
		internal Page Page;

		public virtual object Value { get; set; }
	}

	public class EditBox : Control
	{
		private string text = "";

		public override object Value
		{
			get { return text; }
			set
			{
				text = Converter.CastToString(value);
				Page.Show(Id + " = " + text);
			}
		}
	}

	public class TreeSelectionState
	{
		/// <summary>
		/// The node that the user clicked or opened the menu of.
		/// </summary>
		public object ActionNodeId { get; set; }
	}

	public class Tree : Control
	{
		private readonly TreeSelectionState selection = new TreeSelectionState();

		public override object Value
		{
			get { return selection; }
			set { selection.ActionNodeId = value; }
		}
	}

	public class MenuCommand
	{
		public MenuCommand(string text, string rule)
		{
			Text = text;
			Rule = rule;
		}

		public string Text { get; private set; }
		public string Rule { get; private set; }

		public override string ToString()
		{
			return Text + " -> " + Rule;
		}
	}

	public class ContextMenu
	{
		private readonly List<MenuCommand> items = new List<MenuCommand>();
		internal Control Owner;

		public void Add(MenuCommand command)
		{
			items.Add(command);
			if (Owner != null && Owner.Page != null)
				Owner.Page.Show(Owner.Id + " menu: " + command);
		}

		public override string ToString()
		{
			return string.Join(", ", items);
		}
	}

	public class TreeNodeWeb
	{
		public TreeNodeWeb(string nodeId, string text)
		{
			NodeId = nodeId;
			Text = text;
			MightHaveChildren = true;
			ContextMenu = new ContextMenu();
		}

		public string NodeId { get; private set; }
		public string Text { get; private set; }
		public string IconUrl { get; set; }
		public bool MightHaveChildren { get; set; }
		public ContextMenu ContextMenu { get; private set; }

		public override string ToString()
		{
			string menu = ContextMenu.ToString();
			return NodeId + " \"" + Text + "\"" + (menu.Length > 0 ? " menu: " + menu : "");
		}
	}

	public class Button : Control
	{
		public enum PredefinedButtons { Action }

		public Button()
		{
			ContextMenu = new ContextMenu();
			ContextMenu.Owner = this;
		}

		public PredefinedButtons PredefinedType { get; set; }
		public bool ValidatesPageControls { get; set; }
		public ContextMenu ContextMenu { get; private set; }
	}

	public class ButtonCollection
	{
		private readonly List<Button> buttons = new List<Button>();
		private readonly NavigationBar owner;

		internal ButtonCollection(NavigationBar owner)
		{
			this.owner = owner;
		}

		public void AddButtonAt(int index, Button button)
		{
			buttons.Insert(index, button);
			button.Id = button.Name = owner.Id + "_" + button.PredefinedType;
			button.Page = owner.Page;
			owner.Page.Show(owner.Id + ": " + button.PredefinedType + " button at " + index);
		}
	}

	public class NavigationBar : Control
	{
		public NavigationBar()
		{
			Items = new ButtonCollection(this);
		}

		public ButtonCollection Items { get; private set; }
	}

	public class GridColumn : Control
	{
	}

	public class GridCell
	{
		internal GridCell(object value)
		{
			Value = value;
		}

		public object Value { get; private set; }
	}

	public class GridRow
	{
		public GridRow()
		{
			Cells = new Dictionary<string, GridCell>();
		}

		public Dictionary<string, GridCell> Cells { get; private set; }
	}

	/// <summary>
	/// What the grid posts back: its rows, the row the user selected and the keys of the rows
	/// that the user deleted in the request.
	/// </summary>
	public class GridState
	{
		private readonly Grid grid;
		private DataTable data = new DataTable();

		internal GridState(Grid grid)
		{
			this.grid = grid;
			SelectedRows = new List<GridRow>();
			DeletedKeys = new ArrayList();
		}

		public object SelectedKey { get; private set; }
		public List<GridRow> SelectedRows { get; private set; }
		public ArrayList DeletedKeys { get; private set; }

		public Result AddData(DataTable table, bool append)
		{
			if (append)
				data.Merge(table);
			else
				data = table.Copy();
			List<string> rows = new List<string>();
			foreach (DataRow row in data.Rows)
				rows.Add(string.Join(" | ", row.ItemArray));
			grid.Page.Show(grid.Id + " rows: " + string.Join("; ", rows));
			return Result.Success;
		}

		internal void Select(string key)
		{
			DataRow row = Find(key);
			GridRow selected = new GridRow();
			foreach (DataColumn column in data.Columns)
				selected.Cells[column.ColumnName] = new GridCell(row[column]);
			SelectedKey = key;
			SelectedRows.Clear();
			SelectedRows.Add(selected);
			grid.Page.Show(grid.Id + " selected " + key);
		}

		internal void Delete(string key)
		{
			data.Rows.Remove(Find(key));
			DeletedKeys.Clear();
			DeletedKeys.Add(key);
			grid.Page.Show(grid.Id + " deleted " + key);
		}

		private DataRow Find(string key)
		{
			foreach (DataRow row in data.Rows)
			{
				if (Converter.CastToString(row[grid.KeyColumn]) == key)
					return row;
			}
			throw new ArgumentException("No row " + key + " in " + grid.Id);
		}
	}

	public class Grid : Control
	{
		public Grid()
		{
			State = new GridState(this);
		}

		public GridState State { get; private set; }
		public string KeyColumn { get; set; }
		public int AddAccessID { get; set; }
		public int EditAccessID { get; set; }
		public int DeleteAccessID { get; set; }

		public Result AddData(DataTable table)
		{
			return State.AddData(table, false);
		}

		/// <summary>
		/// The grid's state; setting a key selects that row.
		/// </summary>
		public override object Value
		{
			get { return State; }
			set { State.Select(Converter.CastToString(value)); }
		}
	}
}
