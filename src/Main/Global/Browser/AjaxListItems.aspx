<%@ Page Language="C#" Inherits="Main_Global_Browser_AjaxListItems" %>
<%# PageColumn %>
<asp:Repeater ID="rListItems" runat="server"><ItemTemplate>
<li class="item share<%# Eval("ShareIcon") %>">
	<span class="icon"><img src="<%# Eval("IconUrl") %>" alt="" /></span>
	<span class="manage"><%# Eval("Manage") %><%# Eval("ResourceType").ToString() == "3" ? "<a href=\"Download/" + Eval("ResourceId") + ".ldd\">下载</a>" : "" %></span>
	<span class="last"><%# Eval("Last") %></span>
	<span class="owner"><%# HttpUtility.HtmlEncode(Eval("OwnerName").ToString()) %></span>
	<span class="title"><a href="javascript:goItem(<%# Eval("ResourceId") %>,<%# Eval("ResourceType") %>,<%# Eval("StorageId") %>);"><%# Eval("SubName") %></a> <span class="tooltip"><%# Eval("Tooltip") %></span></span>
</li>
</ItemTemplate></asp:Repeater>
<%# PageNext %>
<li class="count" dataOfCount="<%# ListViewCount %>">共 <%# ListViewCount %> 个项目</li>
