<%@ Page Language="C#" Inherits="Main_Global_Browser_AjaxFolderPopem" %>
<h3>文件夹[<%# TheFolder["Name"] %>]的共享与权限</h3>
<%# Result %>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
	<input type="hidden" name="VerityId" value="<%# VerityId %>" />
	<input type="hidden" name="Class" value="Resource.Folder" />
	<input type="hidden" name="Command" value="Share" />
	<input type="hidden" name="FolderId" value="<%# TheFolder["FolderId"] %>" />
	<input type="hidden" name="SetChild" value="<%# SetChild %>" />
	共享：<label><input type="radio" name="Share" value="1" <%# TheFolder["Share"] + "" != "2" ? "checked=\"checked\"" : "" %> />共享</label>
	<label><input type="radio" name="Share" value="2" <%# TheFolder["Share"] + "" == "2" ? "checked=\"checked\"" : "" %> />不共享</label>
	<input type="submit" value="设置" />
</form>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
	<input type="hidden" name="VerityId" value="<%# VerityId %>" />
	<input type="hidden" name="Class" value="Resource.Folder" />
	<input type="hidden" name="Command" value="PopemAdd" />
	<input type="hidden" name="FolderId" value="<%# TheFolder["FolderId"] %>" />
	<input type="hidden" name="SetChild" value="<%# SetChild %>" />
	添加授权对象（编号|类型，1 分组，2 用户）：<input type="text" id="ownerId" name="OwnerId" autocomplete="off" oninput="doComplete(this, 'Main/Global/Browser/AjaxFolderOwnersComplete.aspx?keyword=');" />
	<a href="javascript:goPicker('Main/Global/Browser/AjaxFolderOwners.aspx?ParentId=0', 'ownerId');">选择</a>
	<input type="submit" value="添加" />
</form>
<asp:DataList ID="rPopems" runat="server">
	<HeaderTemplate>授权对象 | 下载 | 管理 | 上传 | 新建 | 密码</HeaderTemplate>
	<ItemTemplate>
		<%# Eval("OwnerName") %> | <%# Eval("Download") %> | <%# Eval("Manage") %> | <%# Eval("Upload") %> | <%# Eval("Create") %> | <%# Eval("Password") %>
		<a href="javascript:doResourcePopem(<%# TheFolder["FolderId"] %>,<%# SetChild %>,<%# Container.ItemIndex %>);">修改</a>
		<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>" style="display:inline">
			<input type="hidden" name="VerityId" value="<%# VerityId %>" />
			<input type="hidden" name="Class" value="Resource.Folder" />
			<input type="hidden" name="Command" value="PopemRemove" />
			<input type="hidden" name="FolderId" value="<%# TheFolder["FolderId"] %>" />
			<input type="hidden" name="SetChild" value="<%# SetChild %>" />
			<input type="hidden" name="OwnerId" value="<%# Eval("OwnerId") %>" />
			<input type="hidden" name="OwnerType" value="<%# Eval("OwnerType") %>" />
			<input type="submit" value="删除" />
		</form>
	</ItemTemplate>
	<EditItemTemplate>
		<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
			<input type="hidden" name="VerityId" value="<%# VerityId %>" />
			<input type="hidden" name="Class" value="Resource.Folder" />
			<input type="hidden" name="Command" value="PopemEdit" />
			<input type="hidden" name="FolderId" value="<%# TheFolder["FolderId"] %>" />
			<input type="hidden" name="SetChild" value="<%# SetChild %>" />
			<input type="hidden" name="OwnerId" value="<%# Eval("OwnerId") %>" />
			<input type="hidden" name="OwnerType" value="<%# Eval("OwnerType") %>" />
			<%# Eval("OwnerName") %>
			<label><input type="checkbox" name="Download" value="1" <%# Eval("Download").ToString() != "0" ? "checked=\"checked\"" : "" %> />下载</label>
			<label><input type="checkbox" name="Manage" value="1" <%# Eval("Manage").ToString() != "0" ? "checked=\"checked\"" : "" %> />管理</label>
			<label><input type="checkbox" name="Upload" value="1" <%# Eval("Upload").ToString() != "0" ? "checked=\"checked\"" : "" %> />上传</label>
			<label><input type="checkbox" name="Create" value="1" <%# Eval("Create").ToString() != "0" ? "checked=\"checked\"" : "" %> />新建</label>
			密码：<input type="text" name="Password" value="<%# Eval("Password") %>" />
			<input type="submit" value="保存" />
		</form>
	</EditItemTemplate>
</asp:DataList>
