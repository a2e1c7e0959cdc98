<%@ Page Language="C#" Inherits="Main_Manage_Storage_Popem" MasterPageFile="~/Main/Master/hucMain.master" %>
<%@ Register TagPrefix="uc" TagName="hucManage" Src="~/Main/Master/hucManage.ascx" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<uc:hucManage ID="hucManage" runat="server" Selected="Storage" />
<h2>网络硬盘共享权限 - <%# TheStorage["Name"] %></h2>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# VerityId %>" />
<input type="hidden" name="Class" value="Manage.Storage" />
<input type="hidden" name="Command" value="Share" />
<input type="hidden" name="StorageId" value="<%# TheStorage.GetInt("StorageId") %>" />
<input type="hidden" name="SetChild" value="<%# SetChild %>" />
共享：<select name="Share"><option value="1"<%# TheStorage.GetInt("Share", 1) == 1 ? " selected=\"selected\"" : "" %>>共享</option><option value="2"<%# TheStorage.GetInt("Share", 1) == 2 ? " selected=\"selected\"" : "" %>>私有</option></select>
<input type="submit" value="设置共享" />
</form>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# VerityId %>" />
<input type="hidden" name="Class" value="Manage.Storage" />
<input type="hidden" name="Command" value="PopemAdd" />
<input type="hidden" name="StorageId" value="<%# TheStorage.GetInt("StorageId") %>" />
<input type="hidden" name="SetChild" value="<%# SetChild %>" />
添加共享对象 (编号|类型，1 分组 2 用户)：<input type="text" id="ownerId" name="OwnerId" value="" autocomplete="off" oninput="doComplete(this, 'Main/Manage/Storage/AjaxComplete.aspx?keyword=');" />
<input type="submit" value="添加" />
<a href="javascript:goPicker('Main/Manage/Storage/AjaxOwner.aspx?ParentId=0', 'ownerId');">选择用户/分组</a>
</form>
<asp:DataList ID="rPopems" runat="server">
<HeaderTemplate>共享对象 | 下载 | 管理 | 上传 | 新建 | 密码</HeaderTemplate>
<ItemTemplate>
<%# Eval("OwnerName") %> (<%# SXCL.Base.ToInt(Eval("OwnerType")) == 2 ? "用户" : "分组" %>)
| <%# Eval("Download") %> | <%# Eval("Manage") %> | <%# Eval("Upload") %> | <%# Eval("Create") %> | <%# Eval("Password") %>
| <a href="Popem.aspx?StorageId=<%# TheStorage.GetInt("StorageId") %>&amp;SetChild=<%# SetChild %>&amp;index=<%# Container.ItemIndex %>">修改</a>
<form method="post" action="<%# ResolveUrl("~/Command.ashx") %>" style="display:inline">
<input type="hidden" name="VerityId" value="<%# VerityId %>" />
<input type="hidden" name="Class" value="Manage.Storage" />
<input type="hidden" name="Command" value="PopemRemove" />
<input type="hidden" name="StorageId" value="<%# TheStorage.GetInt("StorageId") %>" />
<input type="hidden" name="SetChild" value="<%# SetChild %>" />
<input type="hidden" name="OwnerId" value="<%# Eval("OwnerId") %>" />
<input type="hidden" name="OwnerType" value="<%# Eval("OwnerType") %>" />
<input type="submit" value="移除" />
</form>
</ItemTemplate>
<EditItemTemplate>
<form method="post" action="<%# ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# VerityId %>" />
<input type="hidden" name="Class" value="Manage.Storage" />
<input type="hidden" name="Command" value="PopemEdit" />
<input type="hidden" name="StorageId" value="<%# TheStorage.GetInt("StorageId") %>" />
<input type="hidden" name="SetChild" value="<%# SetChild %>" />
<input type="hidden" name="OwnerId" value="<%# Eval("OwnerId") %>" />
<input type="hidden" name="OwnerType" value="<%# Eval("OwnerType") %>" />
<%# Eval("OwnerName") %>
<label><input type="checkbox" name="Download" value="1"<%# SXCL.Base.ToInt(Eval("Download")) > 0 ? " checked=\"checked\"" : "" %> />下载</label>
<label><input type="checkbox" name="Manage" value="1"<%# SXCL.Base.ToInt(Eval("Manage")) > 0 ? " checked=\"checked\"" : "" %> />管理</label>
<label><input type="checkbox" name="Upload" value="1"<%# SXCL.Base.ToInt(Eval("Upload")) > 0 ? " checked=\"checked\"" : "" %> />上传</label>
<label><input type="checkbox" name="Create" value="1"<%# SXCL.Base.ToInt(Eval("Create")) > 0 ? " checked=\"checked\"" : "" %> />新建</label>
密码：<input type="text" name="Password" value="<%# Eval("Password") %>" />
<input type="submit" value="保存" />
</form>
</EditItemTemplate>
</asp:DataList>
<p><a href="Default.aspx">返回网络硬盘列表</a></p>
</asp:Content>
