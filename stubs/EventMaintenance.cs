// Stand-in of the Welririx host's code-event editor: a modal with an edit box for the
// method name; saving adds that handler to the event, or renames the handler edited.
namespace Welririx.EventMaintenance
{
	using Welririx.Core;
	using Welririx.Core.Business;
	using Welririx.UI.Web;

	public class CodeEventApplet : ChildVisualApplet
	{
		protected override string PageUrl
		{
			get { return PagePath + "/CodeEvent.aspx"; }
		}

		public Result InitView(string owner, string evtName, string scope)
		{
			return InitView(owner, evtName, scope, "", "");
		}

		public Result InitView(string owner, string evtName, string scope, string code, string methodName)
		{
			SaveStateValue("owner", owner);
			SaveStateValue("event", evtName);
			SaveStateValue("method", methodName);
			Result result = OpenModalWindow(PageUrl, 600, 400, "Code Event " + evtName);
			result += SetControlValue("ebMethodName", methodName);
			return result;
		}

		public override Result DefaultSaveRule()
		{
			string owner = (string)GetStateValue("owner");
			WelririxEvent evt = new WelririxEvent();
			evt.ProductFamilyName = Moniker.GetFamilyName(owner);
			evt.BusinessObjectName = Moniker.GetCompName(owner);
			evt.Name = (string)GetStateValue("event");
			Result result = evt.Load();
			if (!evt.IsLoaded)
				return new Result(this, 0, ResultSeverity.Error, result.Description);

			EventHandler handler = new EventHandler();
			foreach (EventHandler associated in evt.AssociatedEvents)
			{
				if (associated.HandlerDisplayName == (string)GetStateValue("method"))
					handler = associated;
			}
			handler.EventKey = evt.EventKey;
			handler.HandlerDisplayName = Converter.CastToString(GetControlValue("ebMethodName"));
			result += handler.IsLoaded ? handler.Update() : handler.Add();
			if (result.IsSuccess)
				result += CloseModalView();
			return result;
		}
	}
}
