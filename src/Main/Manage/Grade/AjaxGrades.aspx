<%@ Page Language="C#" Inherits="Main_Manage_Grade_AjaxGrades" %>
<%@ Register TagPrefix="uc" TagName="hucManage" Src="~/Main/Master/hucManage.ascx" %>
<uc:hucManage ID="hucManage" runat="server" Visible="false" />
<ul>
<asp:Repeater ID="rGrades" runat="server">
<ItemTemplate>
<li dataOfGradeId="<%# Eval("GradeId") %>" dataOfPadding="<%# Eval("Padding") %>"><%# Eval("Name") %>
(空间 <%# SXCL.Base.ToSize(SXCL.Base.ToLong(Eval("Capacity"))) %>，用户 <%# Eval("Users") %>，下级 <%# Eval("Childs") %><%# SXCL.Base.ToInt(Eval("IsDefault")) > 0 ? "，默认" : "" %>)
<a href="AjaxGrades.aspx?ParentId=<%# Eval("GradeId") %>">下级分组</a>
<a href="AjaxForm.aspx?GradeId=<%# Eval("GradeId") %>&amp;ParentId=<%# Request.Params["ParentId"] %>">修改</a>
<a href="AjaxForm.aspx?ParentId=<%# Eval("GradeId") %>">添加下级分组</a></li>
</ItemTemplate>
</asp:Repeater>
</ul>
