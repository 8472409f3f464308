<%@ Control %>
<wx:EditBox id="ebTranGroupType" runat="server" />
<wx:EditBox id="ebDebitBudgetNo" runat="server" DataComponent="JournalSetup" DataMember="DebitBudgetNumberFormula.HandlerDisplayName" />
<wx:EditBox id="ebCreditBudgetNo" runat="server" DataComponent="JournalSetup" DataMember="CreditBudgetNumberFormula.HandlerDisplayName" />
