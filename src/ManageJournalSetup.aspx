<%@ Page %>
<wx:NavigationBar id="NavTop" runat="server" />
<wx:Tree id="trTransGroupsTree" runat="server" />
<wx:Control id="uccDetailInfo" runat="server" />
