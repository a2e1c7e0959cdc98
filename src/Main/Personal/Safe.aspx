<%@ Page Language="C#" Inherits="Main_Personal_Safe" MasterPageFile="~/Main/Master/hucMain.master" %>
<%@ Register TagPrefix="uc" TagName="hucPersonal" Src="~/Main/Master/hucPersonal.ascx" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<uc:hucPersonal ID="hucPersonal" runat="server" Selected="Safe" />
<h2>密码安全</h2>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
	<input type="hidden" name="VerityId" value="<%# VerityId %>" />
	<input type="hidden" name="Class" value="Personal" />
	<input type="hidden" name="Command" value="SetSafe" />
	<p>原密码：<input type="password" name="OldPassword" /></p>
	<p>新密码：<input type="password" name="Password" /></p>
	<p><input type="submit" value="修改密码" /></p>
</form>
</asp:Content>
