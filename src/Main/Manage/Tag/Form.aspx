<%@ Page Language="C#" Inherits="Main_Manage_Tag_Form" MasterPageFile="~/Main/Master/hucMain.master" %>
<%@ Register TagPrefix="uc" TagName="hucManage" Src="~/Main/Master/hucManage.ascx" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<uc:hucManage ID="hucManage" runat="server" Selected="Tag" />
<h2><%# TheTag.GetString("Command") == "Edit" ? "修改标签同义词 - " + TheTag.GetString("Name") : "添加新标签" %></h2>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# VerityId %>" />
<input type="hidden" name="Class" value="Manage.Tag" />
<input type="hidden" name="Command" value="<%# TheTag["Command"] %>" />
<input type="hidden" name="TagId" value="<%# TheTag.GetInt("TagId") %>" />
<%# TheTag.GetString("Command") == "Edit" ? "同义词 (以逗号分隔)：<input type=\"text\" name=\"Synonym\" value=\"" + TheTag.GetString("Synonym") + "\" />" : "标签 (多个以逗号分隔)：<input type=\"text\" name=\"Name\" value=\"\" />" %>
<input type="submit" value="保存" />
</form>
<p><a href="Default.aspx">返回标签列表</a></p>
</asp:Content>
