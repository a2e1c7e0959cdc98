<%@ Page Language="C#" Inherits="Main_User_Default" MasterPageFile="~/Main/Master/hucMain.master" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<h2>用户管理</h2>
<p>当前分组：<a href="Default.aspx?GradeId=<%# ParentId %>&amp;Keyword=<%# HttpUtility.UrlEncode(Keyword) %>"><%# ParentName %></a><%# GradePath %>
(下级分组 <%# ParentChilds %>) <a href="AjaxGrades.aspx?ParentId=<%# ParentId %>">分组树</a></p>
<form method="get" action="Default.aspx">
<input type="hidden" name="GradeId" value="<%# GradeId %>" />
<input type="hidden" name="Order" value="<%# Order %>" />
<input type="hidden" name="DoOrder" value="<%# OrderName %>" />
关键字：<input type="text" name="Keyword" value="<%# HttpUtility.HtmlEncode(Keyword) %>" />
<input type="submit" value="查找" />
排序：<%# OrderName %>
<a href="Default.aspx?GradeId=<%# GradeId %>&amp;Keyword=<%# HttpUtility.UrlEncode(Keyword) %>&amp;Order=Last+Desc&amp;DoOrder=-+最近登录+-">最近登录</a>
<a href="Default.aspx?GradeId=<%# GradeId %>&amp;Keyword=<%# HttpUtility.UrlEncode(Keyword) %>&amp;Order=First+Desc&amp;DoOrder=-+最近注册+-">最近注册</a>
<a href="Default.aspx?GradeId=<%# GradeId %>&amp;Keyword=<%# HttpUtility.UrlEncode(Keyword) %>&amp;Order=Username+Asc&amp;DoOrder=-+用户名+-">用户名</a>
<a href="Default.aspx?GradeId=<%# GradeId %>&amp;Keyword=<%# HttpUtility.UrlEncode(Keyword) %>&amp;Order=Used+Desc&amp;DoOrder=-+已用空间+-">已用空间</a>
</form>
<p><a href="javascript:goDialog('Main/User/AjaxCreate.aspx');">添加新用户</a> (我的权限级别：<%# Popem %>)</p>
<table>
<tr><th>用户名</th><th>昵称</th><th>邮箱</th><th>分组</th><th>权限</th><th>空间</th><th>状态</th><th>最近登录</th><th>操作</th></tr>
<asp:Repeater ID="rUsers" runat="server">
<ItemTemplate>
<tr>
<td><%# Eval("Username") %></td>
<td><%# Eval("Nick") %></td>
<td><%# Eval("Email") %></td>
<td><a href="Default.aspx?GradeId=<%# Eval("GradeId") %>"><%# Eval("GradeName") %></a></td>
<td><%# Eval("PopemName") %></td>
<td><%# SXCL.Base.ToSize(SXCL.Base.ToLong(Eval("Used"))) %> / <%# SXCL.Base.ToSize(SXCL.Base.ToLong(Eval("Capacity"))) %></td>
<td><%# SXCL.Base.ToInt(Eval("Status")) == 2 ? "屏蔽" : "正常" %></td>
<td><%# Eval("Last") %></td>
<td>
<a href="javascript:goDialog('Main/User/AjaxDetail.aspx?UserId=<%# Eval("UserId") %>');">详情</a>
<a href="javascript:goDialog('Main/User/AjaxEdit.aspx?UserId=<%# Eval("UserId") %>');">修改</a>
<a href="javascript:goDialog('Main/User/AjaxSafe.aspx?UserId=<%# Eval("UserId") %>');">密码</a>
</td>
</tr>
</ItemTemplate>
</asp:Repeater>
</table>
<div class="pages"><%# PagesHTML %></div>
<input type="hidden" id="TicketId" value="<%# TicketId %>" />
<input type="hidden" id="ParentBasic" value="<%# ParentBasic %>" />
<input type="hidden" id="ReturnUrl" value="<%# ReturnUrl %>" />
</asp:Content>
