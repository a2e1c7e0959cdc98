<%@ Page Language="C#" Inherits="Main_Manage_Attribute_Default" MasterPageFile="~/Main/Master/hucMain.master" %>
<%@ Register TagPrefix="uc" TagName="hucManage" Src="~/Main/Master/hucManage.ascx" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<uc:hucManage ID="hucManage" runat="server" Selected="Attribute" />
<h2>文件扩展属性</h2>
<p><a href="Form.aspx">添加新文件扩展属性</a></p>
<form id="fUp" method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# SXCL.Current.VerityId() %>" />
<input type="hidden" name="Class" value="Manage.Attribute" />
<input type="hidden" name="Command" value="Up" />
</form>
<form id="fDown" method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# SXCL.Current.VerityId() %>" />
<input type="hidden" name="Class" value="Manage.Attribute" />
<input type="hidden" name="Command" value="Down" />
</form>
<form id="fDelete" method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# SXCL.Current.VerityId() %>" />
<input type="hidden" name="Class" value="Manage.Attribute" />
<input type="hidden" name="Command" value="Delete" />
</form>
<table>
<tr><th>名称</th><th>说明</th><th>类型</th><th>必填</th><th>可选值</th><th>默认值</th><th>仅管理员</th><th>操作</th></tr>
<asp:Repeater ID="rAttributes" runat="server">
<ItemTemplate>
<tr>
<td><%# Eval("Name") %></td>
<td><%# Eval("Remark") %></td>
<td><%# Eval("TypeName") %></td>
<td><%# SXCL.Base.ToInt(Eval("Required")) > 0 ? "是" : "否" %></td>
<td><%# Eval("Values") %></td>
<td><%# Eval("Default") %></td>
<td><%# SXCL.Base.ToInt(Eval("Manager")) > 0 ? "是" : "否" %></td>
<td>
<a href="Form.aspx?AttributeId=<%# Eval("AttributeId") %>">修改</a>
<%# SXCL.Base.ToInt(Eval("ismin")) > 0 ? "<button type=\"submit\" form=\"fUp\" name=\"AttributeId\" value=\"" + Eval("AttributeId") + "\">上移</button>" : "" %>
<%# SXCL.Base.ToInt(Eval("ismax")) > 0 ? "<button type=\"submit\" form=\"fDown\" name=\"AttributeId\" value=\"" + Eval("AttributeId") + "\">下移</button>" : "" %>
<button type="submit" form="fDelete" name="AttributeId" value="<%# Eval("AttributeId") %>">删除</button>
</td>
</tr>
</ItemTemplate>
</asp:Repeater>
</table>
</asp:Content>
