<%@ Page Language="C#" Inherits="Main_Personal_Base" MasterPageFile="~/Main/Master/hucMain.master" %>
<%@ Register TagPrefix="uc" TagName="hucPersonal" Src="~/Main/Master/hucPersonal.ascx" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<uc:hucPersonal ID="hucPersonal" runat="server" Selected="Base" />
<h2>基础资料</h2>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
	<input type="hidden" name="VerityId" value="<%# VerityId %>" />
	<input type="hidden" name="Class" value="Personal" />
	<input type="hidden" name="Command" value="SetBase" />
	<p>用户名：<%# Ticket["Username"] %></p>
	<p>昵称：<input type="text" name="Nick" value="<%# Ticket["Nick"] %>" /></p>
	<p>电子邮箱：<input type="text" name="Email" value="<%# Ticket["Email"] %>" /></p>
	<p>性别：<label><input type="radio" name="Sex" value="1" <%# Ticket.GetInt("Sex", 1) != 2 ? "checked=\"checked\"" : "" %> />男</label> <label><input type="radio" name="Sex" value="2" <%# Ticket.GetInt("Sex", 1) == 2 ? "checked=\"checked\"" : "" %> />女</label></p>
	<p>生日：<input type="text" name="Birthday" value="<%# Ticket.IsNull("Birthday") ? "" : Ticket.GetDateTime("Birthday").ToString("yyyy-MM-dd") %>" /></p>
<asp:Repeater ID="rExtands" runat="server"><ItemTemplate>
	<p><%# Eval("Name") %>：<%# TeldeRen.Global.GetInput("UserExtand." + Eval("ExtandId"), Container.DataItem) %> <%# Eval("Remark") %></p>
</ItemTemplate></asp:Repeater>
	<p><input type="submit" value="保存" /></p>
</form>
</asp:Content>
