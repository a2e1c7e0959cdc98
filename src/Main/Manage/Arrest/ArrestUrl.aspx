<%@ Page Language="C#" Inherits="Main_Manage_Arrest_ArrestUrl" MasterPageFile="~/Main/Master/hucMain.master" %>
<%@ Register TagPrefix="uc" TagName="hucManage" Src="~/Main/Master/hucManage.ascx" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<uc:hucManage ID="hucManage" runat="server" Selected="ArrestUrl" />
<h2>外链 Url 地址</h2>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# VerityId %>" />
<input type="hidden" name="Class" value="Manage.Arrest" />
<input type="hidden" name="Command" value="AddUrl" />
Url：<input type="text" name="Url" value="" />
<select name="State"><option value="2">禁止</option><option value="1">允许</option></select>
<input type="submit" value="添加" />
</form>
<form id="fWarningUrl" method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# VerityId %>" />
<input type="hidden" name="Class" value="Manage.Arrest" />
<input type="hidden" name="Command" value="WarningUrl" />
</form>
<form id="fResetUrl" method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# VerityId %>" />
<input type="hidden" name="Class" value="Manage.Arrest" />
<input type="hidden" name="Command" value="ResetUrl" />
</form>
<form id="fDeleteUrl" method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# VerityId %>" />
<input type="hidden" name="Class" value="Manage.Arrest" />
<input type="hidden" name="Command" value="DeleteUrl" />
</form>
<table>
<tr><th>Url</th><th>状态</th><th>操作</th></tr>
<asp:Repeater ID="rArrestUrls" runat="server">
<ItemTemplate>
<tr>
<td><%# Eval("Url") %></td>
<td><%# SXCL.Base.ToInt(Eval("State")) == 2 ? "禁止" : "允许" %></td>
<td>
<button type="submit" form="fWarningUrl" name="Url" value="<%# Eval("Url") %>">禁止</button>
<button type="submit" form="fResetUrl" name="Url" value="<%# Eval("Url") %>">允许</button>
<button type="submit" form="fDeleteUrl" name="Url" value="<%# Eval("Url") %>">删除</button>
</td>
</tr>
</ItemTemplate>
</asp:Repeater>
</table>
<p><a href="ArrestIP.aspx">限制访问 IP 段</a></p>
</asp:Content>
