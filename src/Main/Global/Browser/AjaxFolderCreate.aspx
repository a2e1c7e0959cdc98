<%@ Page Language="C#" Inherits="Main_Global_Browser_AjaxFolderCreate" %>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
	<input type="hidden" name="VerityId" value="<%# VerityId %>" />
	<input type="hidden" name="Class" value="Resource.Folder" />
	<input type="hidden" name="Command" value="Create" />
	<input type="hidden" name="StorageId" value="<%# StorageId %>" />
	<input type="hidden" name="FolderId" value="<%# FolderId %>" />
	<h3>新建文件夹</h3>
	<p>名称：<input type="text" name="Name" /></p>
	<p>说明：<input type="text" name="Remark" /></p>
	<p><input type="submit" value="新建文件夹" /></p>
</form>
