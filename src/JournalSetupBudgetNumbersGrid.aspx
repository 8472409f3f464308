<%@ Page Inherits="Welririx.Billing.JournalSetupBudgetNumbersGrid" AutoEventWireup="false" %>
<wx:NavigationBar id="PageNavBar" runat="server" />
<wx:Grid id="CalcGrid" runat="server" />
<wx:GridColumn id="intName" runat="server" />
<wx:Button id="button1" runat="server" />
<wx:Button id="button2" runat="server" />
<wx:Button id="button3" runat="server" />
