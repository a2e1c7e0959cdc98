<%@ Page Language="C#" Inherits="Main_Personal_Default" MasterPageFile="~/Main/Master/hucMain.master" %>
<%@ Register TagPrefix="uc" TagName="hucPersonal" Src="~/Main/Master/hucPersonal.ascx" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<uc:hucPersonal ID="hucPersonal" runat="server" Selected="Default" />
<h2>个人首页</h2>
<p>用户名：<%# Ticket["Username"] %></p>
<p>昵称：<%# Ticket["Nick"] %></p>
<p>电子邮箱：<%# Ticket["Email"] %></p>
<p>用户分组：<%# Ticket["GradeName"] %> 用户角色：<%# Ticket["PopemName"] %></p>
<p>年龄：<%# Ticket["Age"] %></p>
<p>空间：<%# SXCL.Base.ToSize(Ticket.GetLong("Used")) %> / <%# SXCL.Base.ToSize(Ticket.GetLong("Capacity")) %></p>
<p>我的资源：<%# Ticket["DefaultPath"] %></p>
<h3>最近操作</h3>
<ul>
<asp:Repeater ID="rLogs" runat="server"><ItemTemplate>
	<li><%# Eval("First") %> <%# Eval("Text") %></li>
</ItemTemplate></asp:Repeater>
</ul>
</asp:Content>
