<%@ Page %>
<wx:EditBox id="ebMethodName" runat="server" />
