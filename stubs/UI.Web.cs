// Stand-in of the Welririx host: applets, pages, views and the client commands. What the
// browser would show goes to the Desktop as readable lines.
namespace Welririx.UI.Web
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Reflection;
	using System.Text.RegularExpressions;
	using Welririx.Core;
	using Welririx.Core.AccessControl;
	using Welririx.Core.Collections;
	using Welririx.UI.Web.Controls;
	using Welririx.UI.Web.Events;
	using Welririx.UI.Web.FormFramework;

	public enum PageValidationMode { HTML }

	public class ViewContext
	{
		public ViewContext(string instanceId, Hashtable session)
		{
			InstanceId = instanceId;
			Session = session;
		}

		public string InstanceId { get; private set; }

		/// <summary>
		/// The control that fired the rule.
		/// </summary>
		public string SourceID { get; set; }

		/// <summary>
		/// Shared by all the applets of the user.
		/// </summary>
		public Hashtable Session { get; private set; }
	}

	public abstract class Command
	{
		protected Command(string text)
		{
			Text = text;
		}

		public string Text { get; private set; }
	}

	public class CmdSetInternalButtonDisabled : Command
	{
		public CmdSetInternalButtonDisabled(string button, bool disabled) : base(button + (disabled ? " disabled" : " enabled"))
		{
		}
	}

	public class CmdSetControlAttribute : Command
	{
		public CmdSetControlAttribute(string control, string attribute, object value) : base(control + " " + attribute + " = " + value)
		{
		}
	}

	public class CmdSetValidationMsg : Command
	{
		public CmdSetValidationMsg(string control, string message) : base(control + " invalid: " + message)
		{
		}
	}

	public class CmdTreeSelectNode : Command
	{
		public CmdTreeSelectNode(string tree, string nodeId) : base(tree + " select " + nodeId)
		{
		}
	}

	public class CmdTreeSetFocusNode : Command
	{
		public CmdTreeSetFocusNode(string tree, string nodeId) : base(tree + " focus " + nodeId)
		{
		}
	}

	public class CmdAddRootTreeNode : Command
	{
		public CmdAddRootTreeNode(string tree, TreeNodeWeb node) : base(tree + " root: " + node)
		{
		}
	}

	public class CmdAddTreeNode : Command
	{
		public CmdAddTreeNode(string tree, string parentId, TreeNodeWeb node, bool expand) : base(tree + " under " + parentId + ": " + node)
		{
		}
	}

	public class CmdShowMessageBox : Command
	{
		public enum MessageBoxType { OK, YesNo }

		public enum MessageBoxButton { Default }

		public CmdShowMessageBox(string text, MessageBoxType type, MessageBoxButton button) : base("message box " + type + ": " + text)
		{
		}
	}

	/// <summary>
	/// A view's page: its controls, and the commands sent to the browser.
	/// </summary>
	public class Page
	{
		internal readonly List<Control> Controls = new List<Control>();
		internal Desktop Desktop;

		public event System.EventHandler Load;

		protected virtual void OnInit(EventArgs e)
		{
		}

		internal void Start()
		{
			OnInit(EventArgs.Empty);
			if (Load != null)
				Load(this, EventArgs.Empty);
		}

		public Result AddCommand(Command command)
		{
			Show(command.Text);
			return Result.Success;
		}

		internal void Show(string line)
		{
			Desktop.Show(line);
		}

		public Control FindControl(string id)
		{
			return Controls.Find(delegate(Control control) { return control.Id == id; });
		}
	}

	/// <summary>
	/// An applet that the Desktop hosts: its components, its state between requests and
	/// its view.
	/// </summary>
	public abstract class VisualApplet
	{
		private readonly Hashtable state = new Hashtable();
		private readonly ComponentList components = new ComponentList();
		internal Desktop Desktop;
		internal EventDelegate OnClose;
		internal string Title;

		protected abstract string PageUrl { get; }

		/// <summary>
		/// The folder of the views: the program's own.
		/// </summary>
		protected string PagePath
		{
			get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); }
		}

		public ViewContext VContext { get; internal set; }
		public User CurrentUser { get; internal set; }
		public Page Page { get; private set; }
		public PageValidationMode PageValidationMode { get; set; }

		public ComponentList CompList
		{
			get { return components; }
		}

		public void SaveStateValue(string key, object value)
		{
			state[key] = value;
		}

		public object GetStateValue(string key)
		{
			return state[key];
		}

		public void ClearStateValue(string key)
		{
			state.Remove(key);
		}

		protected internal virtual Result SetDefaultValues()
		{
			return Result.Success;
		}

		public virtual Result InitView()
		{
			return SetViewPage(PageUrl);
		}

		protected internal virtual Result InitialLoad()
		{
			return Result.Success;
		}

		protected internal virtual Result RetrieveStateSettings()
		{
			return Result.Success;
		}

		protected internal virtual void SaveStateSettings(bool final)
		{
		}

		protected internal virtual void CleanUpStateSettings()
		{
		}

		public virtual Result DefaultSaveRule()
		{
			return Result.Success;
		}

		public Result DefaultCloseRule()
		{
			return Desktop.Close(this);
		}

		protected Result SetViewTabTitle(string title)
		{
			Title = title;
			Desktop.Show("tab title: " + title);
			return Result.Success;
		}

		protected Result SetViewPage(string url)
		{
			return OpenPage(url, "page: ");
		}

		protected Result OpenModalWindow(string url, int width, int height, string title)
		{
			Title = title;
			return OpenPage(url, "modal window " + width + "x" + height + " \"" + title + "\": ");
		}

		/// <summary>
		/// Replaces the placeholder's controls with those of the view, their ids decorated
		/// with the placeholder's.
		/// </summary>
		protected Result SwapView(string placeholder, string url)
		{
			if (Page.FindControl(placeholder) == null)
				return new Result(this, 0, ResultSeverity.Error, "No placeholder " + placeholder);
			string text = File.ReadAllText(url);
			Page.Controls.RemoveAll(delegate(Control control) { return control.Parent == placeholder; });
			Page.Show(placeholder + ": " + Path.GetFileName(url));
			AddControls(text, placeholder);
			return Result.Success;
		}

		protected internal string GetDecoratedName(string id)
		{
			Control found = Page.Controls.Find(delegate(Control control) { return control.Name == id; });
			return found == null ? id : found.Id;
		}

		protected Control FindControl(string id)
		{
			return Page.FindControl(id);
		}

		public object GetControlValue(string id)
		{
			Control control = FindControl(id);
			return control == null ? null : control.Value;
		}

		protected Result SetControlValue(string id, object value)
		{
			return SetValue(FindControl(id), id, value);
		}

		protected Result SetControlValueContaining(string id, object value)
		{
			return SetValue(Page.Controls.Find(delegate(Control control) { return control.Id.Contains(id); }), id, value);
		}

		/// <summary>
		/// HTML mode: the browser validates the controls before it posts, so the page that
		/// reaches the server is valid.
		/// </summary>
		protected bool ValidatePageControls()
		{
			return true;
		}

		protected string LoadLocalString(string key, Type owner)
		{
			return ServerApplication.Strings.LoadLocalString(key);
		}

		protected Result OpenMessageBox(string text)
		{
			return OpenMessageBox(text, CmdShowMessageBox.MessageBoxType.OK);
		}

		protected Result OpenMessageBox(string text, CmdShowMessageBox.MessageBoxType type)
		{
			return OpenMessageBox(text, type, null, CmdShowMessageBox.MessageBoxButton.Default);
		}

		/// <summary>
		/// The Desktop calls the delegate with the user's answer.
		/// </summary>
		protected Result OpenMessageBox(string text, CmdShowMessageBox.MessageBoxType type, EventDelegate onAnswer, CmdShowMessageBox.MessageBoxButton button)
		{
			Desktop.MessageBoxAnswer = onAnswer;
			return Page.AddCommand(new CmdShowMessageBox(text, type, button));
		}

		protected void OpenErrorBox(Exception e)
		{
			Desktop.Show("error box: " + e.Message);
		}

		/// <summary>
		/// Opens the named applet through the InitView that fits the arguments; the delegate
		/// is called when it closes.
		/// </summary>
		protected Result CallChildApplet(string appletName, EventDelegate onClose, params object[] args)
		{
			return Desktop.Start(appletName, onClose, args);
		}

		private Result SetValue(Control control, string id, object value)
		{
			if (control == null)
				return new Result(this, 0, ResultSeverity.Error, "No control " + id);
			control.Value = value;
			return Result.Success;
		}

		private Result OpenPage(string url, string line)
		{
			string text = File.ReadAllText(url);
			Match inherits = Regex.Match(text, "Inherits=\"([^\"]+)\"");
			Page = inherits.Success ? (Page)ServerApplication.NewComponent(inherits.Groups[1].Value, CurrentUser) : new Page();
			Page.Desktop = Desktop;
			Page.Show(line + Path.GetFileName(url));
			AddControls(text, null);
			Page.Start();
			return Result.Success;
		}

		/// <summary>
		/// Makes a control of each &lt;wx:Type id="…"/&gt;, sets the page's field of that name to
		/// it, and fills it from the component and member that it names (initial databinding).
		/// </summary>
		private void AddControls(string text, string placeholder)
		{
			foreach (Match tag in Regex.Matches(text, "<wx:(\\w+)([^>]*)>"))
			{
				Hashtable attributes = new Hashtable(StringComparer.OrdinalIgnoreCase);
				foreach (Match attribute in Regex.Matches(tag.Groups[2].Value, "(\\w+)=\"([^\"]*)\""))
					attributes[attribute.Groups[1].Value] = attribute.Groups[2].Value;
				Control control = (Control)Activator.CreateInstance(typeof(Control).Assembly.GetType("Welririx.UI.Web.Controls." + tag.Groups[1].Value, true));
				control.Name = (string)attributes["id"];
				control.Id = placeholder == null ? control.Name : placeholder + "_" + control.Name;
				control.Parent = placeholder;
				control.Page = Page;
				Page.Controls.Add(control);
				FieldInfo field = Page.GetType().GetField(control.Id, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (field != null)
					field.SetValue(Page, control);
				if (attributes["DataComponent"] != null)
				{
					object value = CompList.GetByID((string)attributes["DataComponent"]);
					foreach (string member in ((string)attributes["DataMember"]).Split('.'))
						value = value.GetType().GetProperty(member).GetValue(value);
					control.Value = value;
				}
			}
		}
	}

	/// <summary>
	/// An applet opened by another through CallChildApplet, as a modal window.
	/// </summary>
	public abstract class ChildVisualApplet : VisualApplet
	{
		protected Result CloseModalView()
		{
			return CloseModalView(new object[0]);
		}

		/// <summary>
		/// Closes the window and calls the caller's delegate with the values.
		/// </summary>
		protected Result CloseModalView(object[] retVal)
		{
			Result result = Desktop.Close(this);
			if (OnClose != null)
				result += OnClose(retVal);
			return result;
		}
	}
}

namespace Welririx.UI.Web.Events
{
	using Welririx.Core;

	public delegate Result EventDelegate(params object[] args);
}
