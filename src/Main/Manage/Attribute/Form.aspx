<%@ Page Language="C#" Inherits="Main_Manage_Attribute_Form" MasterPageFile="~/Main/Master/hucMain.master" %>
<%@ Register TagPrefix="uc" TagName="hucManage" Src="~/Main/Master/hucManage.ascx" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<uc:hucManage ID="hucManage" runat="server" Selected="Attribute" />
<h2><%# Guide %></h2>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# VerityId %>" />
<input type="hidden" name="Class" value="Manage.Attribute" />
<input type="hidden" name="Command" value="<%# TheAttribute["Command"] %>" />
<input type="hidden" name="AttributeId" value="<%# TheAttribute.GetInt("AttributeId") %>" />
<table>
<tr><td>名称</td><td><input type="text" name="Name" value="<%# TheAttribute["Name"] %>" /></td></tr>
<tr><td>说明</td><td><input type="text" name="Remark" value="<%# TheAttribute["Remark"] %>" /></td></tr>
<tr><td>输入类型</td><td><%# TypeSelect %></td></tr>
<tr><td>必填</td><td><select name="Required"><option value="0">否</option><option value="1"<%# TheAttribute.GetInt("Required") > 0 ? " selected=\"selected\"" : "" %>>是</option></select></td></tr>
<tr><td>可选值 (以逗号分隔)</td><td><input type="text" name="Values" value="<%# TheAttribute["Values"] %>" /></td></tr>
<tr><td>默认值</td><td><input type="text" name="Default" value="<%# TheAttribute["Default"] %>" /></td></tr>
<tr><td>仅管理员可修改</td><td><select name="Manager"><option value="0">否</option><option value="1"<%# TheAttribute.GetInt("Manager") > 0 ? " selected=\"selected\"" : "" %>>是</option></select></td></tr>
</table>
<input type="submit" value="保存" />
</form>
<p><a href="Default.aspx">返回文件扩展属性列表</a></p>
</asp:Content>
