<%@ Page Language="C#" Inherits="Main_Global_Browser_AjaxFileEdit" %>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
	<input type="hidden" name="VerityId" value="<%# VerityId %>" />
	<input type="hidden" name="Class" value="Resource.File" />
	<input type="hidden" name="Command" value="Edit" />
	<input type="hidden" name="FileId" value="<%# FileId %>" />
	<h3>修改文件信息</h3>
	<p>名称：<input type="text" name="Name" value="<%# TheFile["Name"] %>" /></p>
	<p>说明：<input type="text" name="Remark" value="<%# TheFile["Remark"] %>" /></p>
	<p>标签：<input type="text" id="fileTags" name="Tags" value="<%# TheFile["Tags"] %>" autocomplete="off" oninput="doComplete(this, 'Main/Global/Browser/AjaxFileEditTagsComplete.aspx?Tags=');" /> <a href="javascript:goPicker('Main/Global/Browser/AjaxFileEditTags.aspx', 'fileTags');">选择标签</a></p>
<asp:Repeater ID="rAttributes" runat="server"><ItemTemplate>
	<p><%# Eval("Name") %>：<%# TeldeRen.Global.GetInput("FileAttribute." + Eval("AttributeId"), Container.DataItem) %> <%# Eval("Remark") %></p>
</ItemTemplate></asp:Repeater>
	<p><input type="submit" value="保存" /></p>
</form>
