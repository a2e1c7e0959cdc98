<%@ Page Language="C#" Inherits="Main_User_AjaxDetail" %>
<table>
<tr><td>用户名</td><td><%# TheUser["Username"] %></td></tr>
<tr><td>昵称</td><td><%# TheUser["Nick"] %></td></tr>
<tr><td>邮箱</td><td><%# TheUser["Email"] %></td></tr>
<tr><td>性别</td><td><%# TheUser.GetInt("Sex") == 2 ? "女" : "男" %></td></tr>
<tr><td>生日</td><td><%# TheUser["Birthday"] %></td></tr>
<tr><td>分组</td><td><%# TheUser["GradeName"] %></td></tr>
<tr><td>权限</td><td><%# TheUser["PopemName"] %></td></tr>
<tr><td>空间</td><td><%# SXCL.Base.ToSize(TheUser.GetLong("Used")) %> / <%# SXCL.Base.ToSize(TheUser.GetLong("Capacity")) %></td></tr>
<tr><td>状态</td><td><%# TheUser.GetInt("Status") == 2 ? "屏蔽" : "正常" %></td></tr>
<tr><td>登录地址</td><td><%# TheUser["Address"] %></td></tr>
<tr><td>注册时间</td><td><%# TheUser["First"] %></td></tr>
<tr><td>最近登录</td><td><%# TheUser["Last"] %></td></tr>
<asp:Repeater ID="rExtands" runat="server">
<ItemTemplate>
<tr><td><%# Eval("Name") %></td><td><%# Eval("ExtandValue") %></td></tr>
</ItemTemplate>
</asp:Repeater>
</table>
