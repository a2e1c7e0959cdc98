<%@ Page Language="C#" Inherits="Main_Global_Browser_AjaxFileRename" %>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
	<input type="hidden" name="VerityId" value="<%# VerityId %>" />
	<input type="hidden" name="Class" value="Resource.File" />
	<input type="hidden" name="Command" value="Rename" />
	<input type="hidden" name="FileId" value="<%# FileId %>" />
	<h3>批量重命名</h3>
	<p>名称：<input type="text" name="Name" /> 起始序号：<input type="text" name="Numeric" value="1" /></p>
	<p><input type="submit" value="重命名" /></p>
</form>
