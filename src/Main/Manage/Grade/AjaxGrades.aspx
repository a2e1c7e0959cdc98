<%@ Page Language="C#" Inherits="Main_Manage_Grade_AjaxGrades" %>
<%@ Register TagPrefix="uc" TagName="hucManage" Src="~/Main/Master/hucManage.ascx" %>
<uc:hucManage ID="hucManage" runat="server" Visible="false" />
<form id="fSubDefault" method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# SXCL.Current.VerityId() %>" />
<input type="hidden" name="Class" value="Manage.Grade" />
<input type="hidden" name="Command" value="SetDefault" />
</form>
<form id="fSubDelete" method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# SXCL.Current.VerityId() %>" />
<input type="hidden" name="Class" value="Manage.Grade" />
<input type="hidden" name="Command" value="Delete" />
<input type="hidden" name="ParentId" value="<%# SXCL.Base.ToInt(Request.Params["ParentId"]) %>" />
</form>
<ul>
<asp:Repeater ID="rGrades" runat="server">
<ItemTemplate>
<li dataOfGradeId="<%# Eval("GradeId") %>" dataOfPadding="<%# Eval("Padding") %>"><%# Eval("Name") %>
(空间 <%# SXCL.Base.ToSize(SXCL.Base.ToLong(Eval("Capacity"))) %>，用户 <%# Eval("Users") %>，下级 <%# Eval("Childs") %><%# SXCL.Base.ToInt(Eval("IsDefault")) > 0 ? "，默认" : "" %>)
<a href="javascript:goDialog('Main/Manage/Grade/AjaxGrades.aspx?ParentId=<%# Eval("GradeId") %>');">下级分组</a>
<a href="javascript:goDialog('Main/Manage/Grade/AjaxForm.aspx?GradeId=<%# Eval("GradeId") %>&amp;ParentId=<%# SXCL.Base.ToInt(Request.Params["ParentId"]) %>');">修改</a>
<a href="javascript:goDialog('Main/Manage/Grade/AjaxForm.aspx?ParentId=<%# Eval("GradeId") %>');">添加下级分组</a>
<button type="submit" form="fSubDefault" name="GradeId" value="<%# Eval("GradeId") %>">设为默认</button>
<button type="submit" form="fSubDelete" name="GradeId" value="<%# Eval("GradeId") %>">删除</button></li>
</ItemTemplate>
</asp:Repeater>
</ul>
