<%@ Page Language="C#" Inherits="Main_Manage_Storage_Default" MasterPageFile="~/Main/Master/hucMain.master" %>
<%@ Register TagPrefix="uc" TagName="hucManage" Src="~/Main/Master/hucManage.ascx" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<uc:hucManage ID="hucManage" runat="server" Selected="Storage" />
<h2>网络硬盘</h2>
<p><a href="Form.aspx">添加新网络硬盘</a></p>
<form id="fSetDefault" method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# SXCL.Current.VerityId() %>" />
<input type="hidden" name="Class" value="Manage.Storage" />
<input type="hidden" name="Command" value="SetDefault" />
</form>
<form id="fDelete" method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# SXCL.Current.VerityId() %>" />
<input type="hidden" name="Class" value="Manage.Storage" />
<input type="hidden" name="Command" value="Delete" />
</form>
<table>
<tr><th>名称</th><th>说明</th><th>物理路径</th><th>容量</th><th>已用</th><th>共享</th><th>所有者</th><th>默认</th><th>操作</th></tr>
<asp:Repeater ID="rStorages" runat="server">
<ItemTemplate>
<tr>
<td><%# Eval("Name") %></td>
<td><%# Eval("Remark") %></td>
<td><%# Eval("Path") %></td>
<td><%# SXCL.Base.ToSize(SXCL.Base.ToLong(Eval("Capacity"))) %></td>
<td><%# SXCL.Base.ToSize(SXCL.Base.ToLong(Eval("Used"))) %></td>
<td><%# Eval("ShareName") %></td>
<td><%# Eval("OwnerName") %></td>
<td><%# SXCL.Base.ToInt(Eval("IsDefault")) > 0 ? "默认" : "" %></td>
<td>
<a href="Form.aspx?StorageId=<%# Eval("StorageId") %>">修改</a>
<a href="Physical.aspx?StorageId=<%# Eval("StorageId") %>">物理路径</a>
<a href="Popem.aspx?StorageId=<%# Eval("StorageId") %>">共享权限</a>
<button type="submit" form="fSetDefault" name="StorageId" value="<%# Eval("StorageId") %>">设为默认</button>
<button type="submit" form="fDelete" name="StorageId" value="<%# Eval("StorageId") %>">删除</button>
</td>
</tr>
</ItemTemplate>
</asp:Repeater>
</table>
</asp:Content>
