<%@ Page Language="C#" Inherits="Main_Global_Broswer_AjaxFileEditTags" %>
<div class="tags" dataOfCode="<%# Code %>">
<ul>
<asp:Repeater ID="rTags" runat="server"><ItemTemplate>
	<li dataOfTag="<%# Eval("Name") %>"><%# Eval("Name") %></li>
</ItemTemplate></asp:Repeater>
</ul>
</div>
