// Stand-in of the Welririx host: the Desktop, the host's request loop and the user's
// browser. It opens applets, fires their rules, sets controls as a user would, answers
// message boxes, and keeps what the browser would show as readable lines.
namespace Welririx.UI.Web.FormFramework
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Reflection;
	using Welririx.Core;
	using Welririx.Core.AccessControl;
	using Welririx.UI.Web.Controls;
	using Welririx.UI.Web.Events;

	public class Desktop
	{
		private readonly List<VisualApplet> applets = new List<VisualApplet>();
		private int instances;
		internal EventDelegate MessageBoxAnswer;

		public Desktop(User user)
		{
			User = user;
			Session = new Hashtable();
			Lines = new List<string>();
		}

		public User User { get; private set; }
		public Hashtable Session { get; private set; }
		public List<string> Lines { get; private set; }

		/// <summary>
		/// The applet on top: the last opened that is not closed.
		/// </summary>
		public VisualApplet Active
		{
			get { return applets.Count > 0 ? applets[applets.Count - 1] : null; }
		}

		public void Show(string line)
		{
			Lines.Add(line);
		}

		/// <summary>
		/// Runs one action line: set, delete, fire, answer, open, or a # comment.
		/// </summary>
		public void Execute(string line)
		{
			if (line.Trim().StartsWith("#"))
				return;
			string[] words = line.Trim().Split(new char[] { ' ' }, 2);
			string rest = words.Length > 1 ? words[1] : null;
			string[] parts = rest == null ? new string[0] : rest.Split(new char[] { ' ' }, 2);
			switch (words[0])
			{
				case "":
					break;
				case "set":
					Set(parts[0], parts.Length > 1 ? parts[1] : "");
					break;
				case "delete":
					Delete(parts[0], parts[1]);
					break;
				case "fire":
					string source = null;
					string argument = parts.Length > 1 ? parts[1] : null;
					if (argument != null && argument.StartsWith("@"))
					{
						string[] sourceAndArgument = argument.Substring(1).Split(new char[] { ' ' }, 2);
						source = sourceAndArgument[0];
						argument = sourceAndArgument.Length > 1 ? sourceAndArgument[1] : null;
					}
					Fire(parts[0], source, argument);
					break;
				case "answer":
					Answer(rest);
					break;
				case "open":
					Open(rest);
					break;
				default:
					Show("unknown action: " + line);
					break;
			}
		}

		/// <summary>
		/// Opens an applet through the InitView that fits the arguments, then InitialLoad.
		/// </summary>
		public void Open(string appletName, params object[] args)
		{
			Run(null, delegate { return Start(appletName, null, args); });
		}

		public void Fire(string rule, string source = null, string argument = null)
		{
			VisualApplet applet = Active;
			MethodInfo method = applet == null ? null : Array.Find(applet.GetType().GetMethods(), delegate(MethodInfo candidate) { return candidate.Name == rule; });
			if (method == null)
			{
				Show("no rule " + rule);
				return;
			}
			Run(applet, delegate
			{
				applet.VContext.SourceID = source == null ? null : applet.GetDecoratedName(source);
				ParameterInfo[] parameters = method.GetParameters();
				object[] args = new object[parameters.Length];
				if (parameters.Length == 1)
					args[0] = parameters[0].ParameterType == typeof(object[]) ? (argument == null ? new object[0] : new object[] { argument }) : argument;
				return (Result)method.Invoke(applet, args);
			});
		}

		/// <summary>
		/// Types a value, clicks a tree node or selects a grid row by key.
		/// </summary>
		public void Set(string control, string value)
		{
			Run(null, delegate
			{
				Find(control).Value = value;
				return Result.Success;
			});
		}

		/// <summary>
		/// The user deletes a grid row.
		/// </summary>
		public void Delete(string grid, string key)
		{
			Run(null, delegate
			{
				((Grid)Find(grid)).State.Delete(key);
				return Result.Success;
			});
		}

		public void Answer(string answer)
		{
			EventDelegate onAnswer = MessageBoxAnswer;
			MessageBoxAnswer = null;
			Show("answer: " + answer);
			if (onAnswer != null)
				Run((VisualApplet)onAnswer.Target, delegate { return onAnswer(answer); });
		}

		internal Result Start(string appletName, EventDelegate onClose, object[] args)
		{
			VisualApplet applet = (VisualApplet)ServerApplication.NewComponent(appletName, User);
			applet.Desktop = this;
			applet.CurrentUser = User;
			applet.VContext = new ViewContext(appletName + "#" + ++instances, Session);
			applet.OnClose = onClose;
			applets.Add(applet);
			try
			{
				Result result = applet.SetDefaultValues();
				MethodInfo initView = Array.Find(applet.GetType().GetMethods(), delegate(MethodInfo method) { return method.Name == "InitView" && Fits(method.GetParameters(), args); });
				if (initView == null)
					throw new MissingMethodException(appletName, "InitView");
				result += (Result)initView.Invoke(applet, args);
				result += applet.InitialLoad();
				applet.SaveStateSettings(false);
				return result;
			}
			catch
			{
				applets.Remove(applet);
				applet.CleanUpStateSettings();
				throw;
			}
		}

		internal Result Close(VisualApplet applet)
		{
			applets.Remove(applet);
			Show("closed: " + applet.Title);
			return Result.Success;
		}

		private Control Find(string id)
		{
			Control control = Active.Page.FindControl(Active.GetDecoratedName(id));
			if (control == null)
				throw new ArgumentException("No control " + id);
			return control;
		}

		private static bool Fits(ParameterInfo[] parameters, object[] args)
		{
			if (parameters.Length != args.Length)
				return false;
			for (int i = 0; i < args.Length; i++)
			{
				Type type = parameters[i].ParameterType;
				if (args[i] == null ? type.IsValueType : !type.IsInstanceOfType(args[i]))
					return false;
			}
			return true;
		}

		/// <summary>
		/// One request: state retrieved, the rule, state saved; a failed Result is shown, and a
		/// throw cleans up the applet's state and is shown as an error.
		/// </summary>
		private void Run(VisualApplet applet, Func<Result> rule)
		{
			try
			{
				Result result = Result.Success;
				if (applet != null)
					result += applet.RetrieveStateSettings();
				result += rule();
				if (applet != null)
					applet.SaveStateSettings(false);
				if (!result.IsSuccess)
					Show("failed: " + result.Description);
			}
			catch (Exception e)
			{
				if (e is TargetInvocationException && e.InnerException != null)
					e = e.InnerException;
				if (applet != null)
					applet.CleanUpStateSettings();
				Show("error: " + e.Message);
			}
		}
	}
}
