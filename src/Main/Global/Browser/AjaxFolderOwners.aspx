<%@ Page Language="C#" Inherits="Main_Global_Browser_AjaxFolderOwners" %>
<ul>
<asp:Repeater ID="rOwners" runat="server"><ItemTemplate>
	<li dataOfOwner="<%# Eval("OwnerId") %>|<%# Eval("OwnerType") %>"><%# Eval("OwnerType").ToString() == "1" ? "[分组]" : "[用户]" %> <%# Eval("Name") %> (<%# Eval("OwnerId") %>|<%# Eval("OwnerType") %>)
		<%# Eval("OwnerType").ToString() == "1" ? "<a href=\"javascript:goPicker('Main/Global/Browser/AjaxFolderOwners.aspx?ParentId=" + Eval("OwnerId") + "');\">下级</a>" : "" %></li>
</ItemTemplate></asp:Repeater>
</ul>
