<%@ Page Language="C#" Inherits="Main_Member_JoinIn" MasterPageFile="~/Main/Master/hucMain.master" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<h2>注册新用户</h2>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
	<input type="hidden" name="VerityId" value="<%# VerityId %>" />
	<input type="hidden" name="Class" value="Member" />
	<input type="hidden" name="Command" value="JoinIn" />
	<p>用户名：<input type="text" name="Username" /></p>
	<p>登录密码：<input type="password" name="Password" /></p>
	<p>电子邮箱：<input type="text" name="Email" /></p>
	<p>昵称：<input type="text" name="Nick" /></p>
	<p>性别：<label><input type="radio" name="Sex" value="1" checked="checked" />男</label> <label><input type="radio" name="Sex" value="2" />女</label></p>
<asp:Repeater ID="rExtands" runat="server"><ItemTemplate>
	<p><%# Eval("Name") %>：<%# TeldeRen.Global.GetInput("UserExtand." + Eval("ExtandId"), Container.DataItem) %> <%# Eval("Remark") %></p>
</ItemTemplate></asp:Repeater>
	<p><input type="submit" value="注册" /></p>
</form>
</asp:Content>
