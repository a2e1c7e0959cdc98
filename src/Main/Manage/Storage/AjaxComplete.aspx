<%@ Page Language="C#" Inherits="Main_Manage_Storage_AjaxComplete" %>
<%@ Register TagPrefix="uc" TagName="hucManage" Src="~/Main/Master/hucManage.ascx" %>
<uc:hucManage ID="hucManage" runat="server" Visible="false" />
<ul>
<asp:Repeater ID="rOwners" runat="server">
<ItemTemplate>
<li dataOfOwnerId="<%# Eval("OwnerId") %>|<%# Eval("OwnerType") %>"><%# SXCL.Base.ToInt(Eval("OwnerType")) == 2 ? "[用户]" : "[分组]" %> <%# Eval("Name") %> (<%# Eval("OwnerId") %>|<%# Eval("OwnerType") %>)</li>
</ItemTemplate>
</asp:Repeater>
</ul>
