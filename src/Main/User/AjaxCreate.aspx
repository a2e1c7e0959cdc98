<%@ Page Language="C#" Inherits="Main_User_AjaxCreate" %>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# VerityId %>" />
<input type="hidden" name="Class" value="User" />
<input type="hidden" name="Command" value="Create" />
<table>
<tr><td>用户名</td><td><input type="text" name="Username" value="" /></td></tr>
<tr><td>密码</td><td><input type="password" name="Password" value="" /></td></tr>
<tr><td>昵称</td><td><input type="text" name="Nick" value="" /></td></tr>
<tr><td>邮箱</td><td><input type="text" name="Email" value="" /></td></tr>
<tr><td>性别</td><td><select name="Sex"><option value="1">男</option><option value="2">女</option></select></td></tr>
<tr><td>分组编号</td><td><input type="text" name="GradeId" value="" /></td></tr>
<tr><td>权限</td><td><select name="Popem"><option value="1">普通用户</option><option value="2">用户组管理员</option><option value="3">管理员</option><option value="4">超级管理员</option></select></td></tr>
<tr><td>状态</td><td><select name="Status"><option value="0">正常</option><option value="2">屏蔽</option></select></td></tr>
</table>
<input type="submit" value="添加用户" />
</form>
