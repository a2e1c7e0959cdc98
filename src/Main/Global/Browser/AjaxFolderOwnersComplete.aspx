<%@ Page Language="C#" Inherits="Main_Global_Browser_AjaxFolderOwnersComplete" %>
<ul>
<asp:Repeater ID="rOwners" runat="server"><ItemTemplate>
	<li dataOfOwner="<%# Eval("OwnerId") %>|<%# Eval("OwnerType") %>"><%# Eval("Name") %></li>
</ItemTemplate></asp:Repeater>
</ul>
