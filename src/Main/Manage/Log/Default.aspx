<%@ Page Language="C#" Inherits="Main_Manage_Log_Default" MasterPageFile="~/Main/Master/hucMain.master" %>
<%@ Register TagPrefix="uc" TagName="hucManage" Src="~/Main/Master/hucManage.ascx" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<uc:hucManage ID="hucManage" runat="server" Selected="Log" />
<h2>系统日志 - <%# Username %></h2>
<form method="get" action="Default.aspx">
用户编号：<input type="text" name="UserId" value="<%# Request.Params["UserId"] %>" size="6" />
从 <input type="text" name="StartDate" value="<%# StartDate %>" size="10" />
到 <input type="text" name="EndDate" value="<%# EndDate %>" size="10" />
<input type="submit" value="查询" />
</form>
<table>
<tr><th>时间</th><th>用户</th><th>内容</th></tr>
<asp:Repeater ID="rLogs" runat="server">
<ItemTemplate>
<tr>
<td><%# Eval("First") %></td>
<td><a href="Default.aspx?UserId=<%# Eval("UserId") %>&amp;StartDate=<%# StartDate %>&amp;EndDate=<%# EndDate %>"><%# Eval("Username") %></a></td>
<td><%# Eval("Text") %></td>
</tr>
</ItemTemplate>
</asp:Repeater>
</table>
<div class="pages"><%# PagesHTML %></div>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# SXCL.Current.VerityId() %>" />
<input type="hidden" name="Class" value="Manage.Log" />
<input type="hidden" name="Command" value="Clear" />
<input type="submit" value="清空系统日志" />
</form>
</asp:Content>
