<%@ Page Language="C#" Inherits="Main_User_AjaxEdit" %>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# VerityId %>" />
<input type="hidden" name="Class" value="User" />
<input type="hidden" name="Command" value="Edit" />
<input type="hidden" name="UserId" value="<%# TheUser.GetInt("UserId") %>" />
<table>
<tr><td>用户名</td><td><%# TheUser["Username"] %></td></tr>
<tr><td>昵称</td><td><input type="text" name="Nick" value="<%# TheUser["Nick"] %>" /></td></tr>
<tr><td>邮箱</td><td><input type="text" name="Email" value="<%# TheUser["Email"] %>" /></td></tr>
<tr><td>性别</td><td><select name="Sex"><option value="1">男</option><option value="2"<%# TheUser.GetInt("Sex") == 2 ? " selected=\"selected\"" : "" %>>女</option></select></td></tr>
<tr><td>分组编号</td><td><input type="text" name="GradeId" value="<%# TheUser.GetInt("GradeId") %>" /> (<%# TheUser["GradeName"] %>)</td></tr>
<tr><td>权限</td><td><select name="Popem">
<option value="1"<%# TheUser.GetInt("Popem") == 1 ? " selected=\"selected\"" : "" %>>普通用户</option>
<option value="2"<%# TheUser.GetInt("Popem") == 2 ? " selected=\"selected\"" : "" %>>用户组管理员</option>
<option value="3"<%# TheUser.GetInt("Popem") == 3 ? " selected=\"selected\"" : "" %>>管理员</option>
<option value="4"<%# TheUser.GetInt("Popem") == 4 ? " selected=\"selected\"" : "" %>>超级管理员</option>
</select></td></tr>
<tr><td>状态</td><td><select name="Status"><option value="0">正常</option><option value="2"<%# TheUser.GetInt("Status") == 2 ? " selected=\"selected\"" : "" %>>屏蔽</option></select></td></tr>
<%# IPSignIn == "True" ? "<tr><td>登录 IP</td><td><input type=\"text\" name=\"Address\" value=\"" + TheUser.GetString("Address") + "\" /></td></tr>" : "" %>
<asp:Repeater ID="rExtands" runat="server">
<ItemTemplate>
<tr><td><%# Eval("Name") %><%# SXCL.Base.ToInt(Eval("Required")) > 0 ? " *" : "" %></td><td><%# TeldeRen.Global.GetInput("UserExtand." + Eval("ExtandId"), Container.DataItem) %> <%# Eval("Remark") %></td></tr>
</ItemTemplate>
</asp:Repeater>
</table>
<input type="submit" value="保存" />
</form>
