<%@ Page Language="C#" Inherits="Main_Manage_Storage_Form" MasterPageFile="~/Main/Master/hucMain.master" %>
<%@ Register TagPrefix="uc" TagName="hucManage" Src="~/Main/Master/hucManage.ascx" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<uc:hucManage ID="hucManage" runat="server" Selected="Storage" />
<h2><%# Guide %></h2>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# VerityId %>" />
<input type="hidden" name="Class" value="Manage.Storage" />
<input type="hidden" name="Command" value="<%# TheStorage["Command"] %>" />
<input type="hidden" name="StorageId" value="<%# TheStorage.GetInt("StorageId") %>" />
<table>
<tr><td>名称</td><td><input type="text" name="Name" value="<%# TheStorage["Name"] %>" /></td></tr>
<tr><td>说明</td><td><input type="text" name="Remark" value="<%# TheStorage["Remark"] %>" /></td></tr>
<tr><td>物理路径</td><td><%# TheStorage.GetInt("StorageId") > 0 ? TheStorage.GetString("Path") + " <a href=\"Physical.aspx?StorageId=" + TheStorage.GetInt("StorageId") + "\">修改物理路径</a>" : "<input type=\"text\" name=\"Path\" value=\"\" />" %></td></tr>
<tr><td>容量 (MB)</td><td><input type="text" name="Capacity" value="<%# TheStorage.GetLong("Capacity") / 1048576 %>" /></td></tr>
<tr><td>共享</td><td><select name="Share"><option value="1"<%# TheStorage.GetInt("Share", 1) == 1 ? " selected=\"selected\"" : "" %>>共享</option><option value="2"<%# TheStorage.GetInt("Share", 1) == 2 ? " selected=\"selected\"" : "" %>>私有</option></select></td></tr>
<tr><td>应用到下级</td><td><select name="SetChild"><option value="1">是</option><option value="0">否</option></select></td></tr>
</table>
<input type="submit" value="保存" />
</form>
<p><a href="Default.aspx">返回网络硬盘列表</a></p>
</asp:Content>
