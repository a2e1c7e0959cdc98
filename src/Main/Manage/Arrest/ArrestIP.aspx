<%@ Page Language="C#" Inherits="Main_Manage_Arrest_ArrestIP" MasterPageFile="~/Main/Master/hucMain.master" %>
<%@ Register TagPrefix="uc" TagName="hucManage" Src="~/Main/Master/hucManage.ascx" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<uc:hucManage ID="hucManage" runat="server" Selected="ArrestIP" />
<h2>限制访问 IP 段</h2>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# VerityId %>" />
<input type="hidden" name="Class" value="Manage.Arrest" />
<input type="hidden" name="Command" value="AddIP" />
起始 IP：<input type="text" name="StartIP" value="" />
结束 IP：<input type="text" name="EndIP" value="" />
<input type="submit" value="添加" />
</form>
<table>
<tr><th>IP 段</th><th>起始</th><th>结束</th><th>操作</th></tr>
<asp:Repeater ID="rArrestIPs" runat="server">
<ItemTemplate>
<tr>
<td><%# Eval("IPArea") %></td>
<td><%# Eval("IPArea") %>.<%# Eval("Min") %></td>
<td><%# Eval("IPArea") %>.<%# Eval("Max") %></td>
<td>
<form method="post" action="<%# ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# VerityId %>" />
<input type="hidden" name="Class" value="Manage.Arrest" />
<input type="hidden" name="Command" value="DeleteIP" />
<input type="hidden" name="IPArea" value="<%# Eval("IPArea") %>" />
<input type="hidden" name="Min" value="<%# Eval("Min") %>" />
<input type="hidden" name="Max" value="<%# Eval("Max") %>" />
<input type="submit" value="删除" />
</form>
</td>
</tr>
</ItemTemplate>
</asp:Repeater>
</table>
<p><a href="ArrestUrl.aspx">外链 Url 地址</a></p>
</asp:Content>
