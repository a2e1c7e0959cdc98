<%@ Page Language="C#" Inherits="Main_Manage_Storage_Physical" MasterPageFile="~/Main/Master/hucMain.master" %>
<%@ Register TagPrefix="uc" TagName="hucManage" Src="~/Main/Master/hucManage.ascx" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<uc:hucManage ID="hucManage" runat="server" Selected="Storage" />
<h2>修改网络硬盘物理路径 - <%# TheStorage["Name"] %></h2>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# VerityId %>" />
<input type="hidden" name="Class" value="Manage.Storage" />
<input type="hidden" name="Command" value="Path" />
<input type="hidden" name="StorageId" value="<%# TheStorage.GetInt("StorageId") %>" />
<table>
<tr><td>物理路径</td><td><input type="text" name="Path" value="<%# TheStorage["Path"] %>" /></td></tr>
<tr><td>容量 (MB)</td><td><input type="text" name="Capacity" value="<%# TheStorage.GetLong("Capacity") / 1048576 %>" /></td></tr>
<tr><td>已用空间</td><td><%# SXCL.Base.ToSize(TheStorage.GetLong("Used")) %></td></tr>
</table>
<input type="submit" value="保存" />
</form>
<p><a href="Default.aspx">返回网络硬盘列表</a></p>
</asp:Content>
