<%@ Page Language="C#" Inherits="Main_Manage_Grade_Default" MasterPageFile="~/Main/Master/hucMain.master" %>
<%@ Register TagPrefix="uc" TagName="hucManage" Src="~/Main/Master/hucManage.ascx" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<uc:hucManage ID="hucManage" runat="server" Selected="Grade" />
<h2>用户分组</h2>
<p><a href="javascript:goDialog('Main/Manage/Grade/AjaxForm.aspx?ParentId=0');">添加新分组</a></p>
<form id="fSetDefault" method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# SXCL.Current.VerityId() %>" />
<input type="hidden" name="Class" value="Manage.Grade" />
<input type="hidden" name="Command" value="SetDefault" />
</form>
<form id="fDelete" method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# SXCL.Current.VerityId() %>" />
<input type="hidden" name="Class" value="Manage.Grade" />
<input type="hidden" name="Command" value="Delete" />
<input type="hidden" name="ParentId" value="0" />
</form>
<table>
<tr><th>分组</th><th>空间</th><th>用户数</th><th>下级分组</th><th>默认</th><th>操作</th></tr>
<asp:Repeater ID="rGrades" runat="server">
<ItemTemplate>
<tr>
<td><%# Eval("Name") %></td>
<td><%# SXCL.Base.ToSize(SXCL.Base.ToLong(Eval("Capacity"))) %></td>
<td><%# Eval("Users") %></td>
<td><a href="javascript:goDialog('Main/Manage/Grade/AjaxGrades.aspx?ParentId=<%# Eval("GradeId") %>');"><%# Eval("Childs") %></a></td>
<td><%# SXCL.Base.ToInt(Eval("IsDefault")) > 0 ? "默认" : "" %></td>
<td>
<a href="javascript:goDialog('Main/Manage/Grade/AjaxForm.aspx?GradeId=<%# Eval("GradeId") %>&amp;ParentId=0');">修改</a>
<a href="javascript:goDialog('Main/Manage/Grade/AjaxForm.aspx?ParentId=<%# Eval("GradeId") %>');">添加下级分组</a>
<button type="submit" form="fSetDefault" name="GradeId" value="<%# Eval("GradeId") %>">设为默认</button>
<button type="submit" form="fDelete" name="GradeId" value="<%# Eval("GradeId") %>">删除</button>
</td>
</tr>
</ItemTemplate>
</asp:Repeater>
</table>
</asp:Content>
