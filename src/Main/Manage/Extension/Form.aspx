<%@ Page Language="C#" Inherits="Main_Manage_Extension_Form" MasterPageFile="~/Main/Master/hucMain.master" %>
<%@ Register TagPrefix="uc" TagName="hucManage" Src="~/Main/Master/hucManage.ascx" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<uc:hucManage ID="hucManage" runat="server" Selected="Extension" />
<h2>添加新文件类型</h2>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# VerityId %>" />
<input type="hidden" name="Class" value="Manage.Extension" />
<input type="hidden" name="Command" value="Add" />
<table>
<tr><td>扩展名 (多个以逗号分隔)</td><td><input type="text" name="Extension" value="" /></td></tr>
<tr><td>名称</td><td><input type="text" name="Name" value="" /></td></tr>
<tr><td>状态</td><td><select name="State"><option value="1">正常</option><option value="2">危险 (禁止上传)</option></select></td></tr>
</table>
<input type="submit" value="添加" />
</form>
<p><a href="Default.aspx">返回文件类型列表</a></p>
</asp:Content>
