<%@ Page Language="C#" Inherits="Main_Personal_Default" MasterPageFile="~/Main/Master/hucMain.master" %>
<%@ Register TagPrefix="uc" TagName="hucPersonal" Src="~/Main/Master/hucPersonal.ascx" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<uc:hucPersonal ID="hucPersonal" runat="server" Selected="Default" />
<h2>个人首页</h2>
<p>用户名：<%# TheUser["Username"] %></p>
<p>昵称：<%# TheUser["Nick"] %></p>
<p>电子邮箱：<%# TheUser["Email"] %></p>
<p>用户分组：<%# TheUser["GradeName"] %> 用户角色：<%# TheUser["PopemName"] %></p>
<p>年龄：<%# TheUser["Age"] %></p>
<p>空间：<%# SXCL.Base.ToSize(TheUser.GetLong("Used")) %> / <%# SXCL.Base.ToSize(TheUser.GetLong("Capacity")) %></p>
<p>我的资源：<%# TheUser["DefaultPath"] %></p>
<h3>最近操作</h3>
<ul>
<asp:Repeater ID="rLogs" runat="server"><ItemTemplate>
	<li><%# Eval("First") %> <%# Eval("Text") %></li>
</ItemTemplate></asp:Repeater>
</ul>
</asp:Content>
