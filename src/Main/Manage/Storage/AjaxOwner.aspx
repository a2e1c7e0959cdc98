<%@ Page Language="C#" Inherits="Main_Manage_Storage_AjaxOwner" %>
<%@ Register TagPrefix="uc" TagName="hucManage" Src="~/Main/Master/hucManage.ascx" %>
<uc:hucManage ID="hucManage" runat="server" Visible="false" />
<ul>
<asp:Repeater ID="rOwners" runat="server">
<ItemTemplate>
<li dataOfOwnerId="<%# Eval("OwnerId") %>|<%# Eval("OwnerType") %>" dataOfPadding="<%# Eval("Padding") %>"><%# SXCL.Base.ToInt(Eval("OwnerType")) == 2 ? "[用户]" : "[分组]" %> <%# Eval("Name") %> (<%# Eval("OwnerId") %>|<%# Eval("OwnerType") %>)<%# SXCL.Base.ToInt(Eval("OwnerType")) != 2 && SXCL.Base.ToInt(Eval("Childs")) > 0 ? " <a href=\"javascript:goPicker('Main/Manage/Storage/AjaxOwner.aspx?ParentId=" + Eval("OwnerId") + "');\">下级</a>" : "" %></li>
</ItemTemplate>
</asp:Repeater>
</ul>
