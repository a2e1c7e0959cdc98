<%@ Page Language="C#" Inherits="Main_Global_Browser_AjaxFileUpload" %>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>" enctype="multipart/form-data">
	<input type="hidden" name="VerityId" value="<%# VerityId %>" />
	<input type="hidden" name="Class" value="Resource.File" />
	<input type="hidden" name="Command" value="Upload" />
	<input type="hidden" name="StorageId" value="<%# StorageId %>" />
	<input type="hidden" name="FolderId" value="<%# FolderId %>" />
	<h3>上传文件</h3>
	<p>文件：<input type="file" name="FileData" onchange="this.form.Filename.value = this.value.replace(/^.*[\\\/]/, '');" /></p>
	<p>文件名：<input type="text" name="Filename" /></p>
	<p><label><input type="checkbox" name="IsConvert" value="1" />覆盖同名文件</label></p>
<asp:Repeater ID="rAttributes" runat="server"><ItemTemplate>
	<p><%# Eval("Name") %>：<%# TeldeRen.Global.GetInput("FileAttribute." + Eval("AttributeId"), Container.DataItem) %> <%# Eval("Remark") %></p>
</ItemTemplate></asp:Repeater>
	<p><input type="submit" value="上传" /></p>
</form>
