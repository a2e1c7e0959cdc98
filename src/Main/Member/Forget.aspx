<%@ Page Language="C#" Inherits="Main_Member_Forget" MasterPageFile="~/Main/Master/hucMain.master" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<h2>找回密码</h2>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
	<input type="hidden" name="VerityId" value="<%# VerityId %>" />
	<input type="hidden" name="Class" value="Member" />
	<input type="hidden" name="Command" value="Forget" />
	<p>用户名：<input type="text" name="Username" /></p>
	<p>电子邮箱：<input type="text" name="Email" /></p>
	<p><input type="submit" value="找回密码" /></p>
</form>
</asp:Content>
