<%@ Page Language="C#" Inherits="Main_Global_Browser_AjaxFileAttribute" %>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
	<input type="hidden" name="VerityId" value="<%# VerityId %>" />
	<input type="hidden" name="Class" value="Resource.File" />
	<input type="hidden" name="Command" value="Attribute" />
	<input type="hidden" name="FileId" value="<%# FileId %>" />
	<h3>设置扩展属性</h3>
<asp:Repeater ID="rAttributes" runat="server"><ItemTemplate>
	<p><%# Eval("Name") %>：<%# TeldeRen.Global.GetInput("FileAttribute." + Eval("AttributeId"), Container.DataItem) %> <%# Eval("Remark") %></p>
</ItemTemplate></asp:Repeater>
	<p><input type="submit" value="保存" /></p>
</form>
