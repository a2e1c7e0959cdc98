<%@ Page Language="C#" Inherits="Main_Manage_Extension_Upload" MasterPageFile="~/Main/Master/hucMain.master" %>
<%@ Register TagPrefix="uc" TagName="hucManage" Src="~/Main/Master/hucManage.ascx" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<uc:hucManage ID="hucManage" runat="server" Selected="Extension" />
<h2>修改文件类型 - <%# Extension["Extension"] %></h2>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>" enctype="multipart/form-data">
<input type="hidden" name="VerityId" value="<%# VerityId %>" />
<input type="hidden" name="Class" value="Manage.Extension" />
<input type="hidden" name="Command" value="Edit" />
<input type="hidden" name="ExtensionId" value="<%# Extension.GetInt("ExtensionId") %>" />
<table>
<tr><td>名称</td><td><input type="text" name="Name" value="<%# Extension["Name"] %>" /></td></tr>
<tr><td>类型</td><td><%# Extension["TypeName"] %></td></tr>
<tr><td>小图标 (16x16)</td><td><img src="<%# ResolveUrl("~/" + Extension.GetString("Icon")) %>" alt="" /> <input type="file" name="Icon" /></td></tr>
<tr><td>大图标 (32x32)</td><td><img src="<%# ResolveUrl("~/" + Extension.GetString("Thumb")) %>" alt="" /> <input type="file" name="Thumb" /></td></tr>
</table>
<input type="submit" value="保存" />
</form>
<p><a href="Default.aspx">返回文件类型列表</a></p>
</asp:Content>
