<%@ Page Language="C#" Inherits="Main_Manage_Extension_Default" MasterPageFile="~/Main/Master/hucMain.master" %>
<%@ Register TagPrefix="uc" TagName="hucManage" Src="~/Main/Master/hucManage.ascx" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<uc:hucManage ID="hucManage" runat="server" Selected="Extension" />
<h2>文件类型</h2>
<p><a href="Form.aspx">添加新文件类型</a></p>
<form id="fWarning" method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# SXCL.Current.VerityId() %>" />
<input type="hidden" name="Class" value="Manage.Extension" />
<input type="hidden" name="Command" value="Warning" />
</form>
<form id="fReset" method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# SXCL.Current.VerityId() %>" />
<input type="hidden" name="Class" value="Manage.Extension" />
<input type="hidden" name="Command" value="Reset" />
</form>
<form id="fDelete" method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# SXCL.Current.VerityId() %>" />
<input type="hidden" name="Class" value="Manage.Extension" />
<input type="hidden" name="Command" value="Delete" />
</form>
<table>
<tr><th>图标</th><th>扩展名</th><th>名称</th><th>类型</th><th>文件数</th><th>状态</th><th>操作</th></tr>
<asp:Repeater ID="rExtensions" runat="server">
<ItemTemplate>
<tr>
<td><img src="<%# ResolveUrl("~/" + Eval("Icon")) %>" alt="" /> <img src="<%# ResolveUrl("~/" + Eval("Thumb")) %>" alt="" /></td>
<td><%# Eval("Extension") %></td>
<td><%# Eval("Name") %></td>
<td><%# Eval("TypeName") %></td>
<td><%# Eval("Files") %></td>
<td><%# SXCL.Base.ToInt(Eval("State")) == 2 ? "禁止上传" : "正常" %></td>
<td>
<a href="Upload.aspx?ExtensionId=<%# Eval("ExtensionId") %>">修改</a>
<button type="submit" form="fWarning" name="ExtensionId" value="<%# Eval("ExtensionId") %>">禁止上传</button>
<button type="submit" form="fReset" name="ExtensionId" value="<%# Eval("ExtensionId") %>">允许上传</button>
<button type="submit" form="fDelete" name="ExtensionId" value="<%# Eval("ExtensionId") %>">删除</button>
</td>
</tr>
</ItemTemplate>
</asp:Repeater>
</table>
</asp:Content>
