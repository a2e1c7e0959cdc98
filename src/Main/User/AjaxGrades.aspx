<%@ Page Language="C#" Inherits="Main_User_AjaxGrades" %>
<ul>
<asp:Repeater ID="rGrades" runat="server">
<ItemTemplate>
<li dataOfGradeId="<%# Eval("GradeId") %>" dataOfPadding="<%# Eval("Padding") %>"><a href="Default.aspx?GradeId=<%# Eval("GradeId") %>"><%# Eval("Name") %></a> (用户 <%# Eval("Users") %>)<%# SXCL.Base.ToInt(Eval("Childs")) > 0 ? " <a href=\"AjaxGrades.aspx?ParentId=" + Eval("GradeId") + "\">下级分组</a>" : "" %></li>
</ItemTemplate>
</asp:Repeater>
</ul>
