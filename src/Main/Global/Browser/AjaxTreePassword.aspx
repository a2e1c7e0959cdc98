<%@ Page Language="C#" Inherits="Main_Global_Browser_AjaxTreePassword" %>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
	<input type="hidden" name="VerityId" value="<%# VerityId %>" />
	<input type="hidden" name="Class" value="Resource.Resource" />
	<input type="hidden" name="Command" value="AddPassword" />
	<input type="hidden" name="ResourceId" value="<%# ResourceId %>" />
	<input type="hidden" name="ResourceType" value="<%# ResourceType %>" />
	<h3>请输入访问密码</h3>
	<p>密码：<input type="password" name="Password" /> <input type="submit" value="确定" /></p>
</form>
