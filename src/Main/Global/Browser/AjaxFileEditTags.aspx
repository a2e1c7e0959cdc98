<%@ Page Language="C#" Inherits="Main_Global_Browser_AjaxFileEditTags" %>
<div class="tags" dataOfCode="<%# Code %>">
<p><% foreach (char c in "ABCDEFGHIJKLMNOPQRSTUVWXYZ") { %><a href="javascript:goPicker('Main/Global/Browser/AjaxFileEditTags.aspx?Code=<%= c %>');"><%= c %></a> <% } %></p>
<form onsubmit="goPicker('Main/Global/Browser/AjaxFileEditTags.aspx?keyword=' + encodeURIComponent(this.keyword.value)); return false;"><input type="text" name="keyword" /> <input type="submit" value="查找标签" /></form>
<ul>
<asp:Repeater ID="rTags" runat="server"><ItemTemplate>
	<li dataOfTag="<%# Eval("Name") %>"><%# Eval("Name") %></li>
</ItemTemplate></asp:Repeater>
</ul>
</div>
