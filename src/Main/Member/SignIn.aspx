<%@ Page Language="C#" Inherits="Main_Member_SignIn" MasterPageFile="~/Main/Master/hucMain.master" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<h2>用户登录</h2>
<asp:Literal ID="lResult" runat="server" />
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
	<input type="hidden" name="VerityId" value="<%# VerityId %>" />
	<input type="hidden" name="Class" value="Member" />
	<input type="hidden" name="Command" value="SignIn" />
	<p>用户名或电子邮箱：<input type="text" name="Username" /></p>
	<p>登录密码：<input type="password" name="Password" /></p>
	<p><label><input type="checkbox" name="Remember" value="1" />记住我（14 天）</label></p>
	<p><input type="submit" value="登录" /> <a href="Forget.aspx">忘记密码</a> <a href="javascript:goJoinIn(<%= TeldeRen.Global.JoinIn.ToString().ToLower() %>);"><%= TeldeRen.Global.JoinIn ? "注册新用户" : "如何成为注册用户" %></a></p>
</form>
</asp:Content>
