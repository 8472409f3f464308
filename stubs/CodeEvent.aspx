<%-- Stand-in of the Welririx host: the view of the code-event editor. --%>
<%@ Page %>
<wx:EditBox id="ebMethodName" runat="server" />
