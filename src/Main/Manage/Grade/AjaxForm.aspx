<%@ Page Language="C#" Inherits="Main_Manage_Grade_AjaxForm" %>
<%@ Register TagPrefix="uc" TagName="hucManage" Src="~/Main/Master/hucManage.ascx" %>
<uc:hucManage ID="hucManage" runat="server" Visible="false" />
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# VerityId %>" />
<input type="hidden" name="Class" value="Manage.Grade" />
<input type="hidden" name="Command" value="<%# TheGrade["Command"] %>" />
<input type="hidden" name="GradeId" value="<%# TheGrade.GetInt("GradeId") %>" />
<input type="hidden" name="ParentId" value="<%# TheGrade.GetInt("ParentId") %>" />
<table>
<tr><td>分组名称</td><td><input type="text" name="Name" value="<%# TheGrade["Name"] %>" /></td></tr>
<tr><td>空间 (MB)</td><td><input type="text" name="Capacity" value="<%# TheGrade.GetLong("Capacity") / 1048576 %>" /></td></tr>
</table>
<input type="submit" value="<%# TheGrade.GetString("Command") == "Edit" ? "修改分组" : "添加分组" %>" />
</form>
