<%@ Page Language="C#" Inherits="Main_Global_Browser_AjaxFileEditTagsComplete" %>
<ul>
<asp:Repeater ID="rTags" runat="server"><ItemTemplate>
	<li dataOfTag="<%# Eval("Name") %>"><%# Eval("Name") %></li>
</ItemTemplate></asp:Repeater>
</ul>
