<%@ Page Language="C#" Inherits="Main_Global_Browser_AjaxFolderEdit" %>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
	<input type="hidden" name="VerityId" value="<%# VerityId %>" />
	<input type="hidden" name="Class" value="Resource.Folder" />
	<input type="hidden" name="Command" value="Edit" />
	<input type="hidden" name="FolderId" value="<%# FolderId %>" />
	<h3>修改文件夹信息</h3>
	<p>名称：<input type="text" name="Name" value="<%# TheFolder["Name"] %>" /></p>
	<p>说明：<input type="text" name="Remark" value="<%# TheFolder["Remark"] %>" /></p>
	<p><input type="submit" value="保存" /></p>
</form>
