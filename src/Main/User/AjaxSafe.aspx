<%@ Page Language="C#" Inherits="Main_User_AjaxSafe" %>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# VerityId %>" />
<input type="hidden" name="Class" value="User" />
<input type="hidden" name="Command" value="Safe" />
<input type="hidden" name="UserId" value="<%# TheUser.GetInt("UserId") %>" />
<table>
<tr><td>用户名</td><td><%# TheUser["Username"] %> (<%# TheUser["Nick"] %>)</td></tr>
<tr><td>新密码</td><td><input type="password" name="Password" value="" /></td></tr>
</table>
<input type="submit" value="重设密码" />
</form>
