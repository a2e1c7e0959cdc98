<%@ Page Language="C#" Inherits="Main_Personal_Header" MasterPageFile="~/Main/Master/hucMain.master" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<h2>头像图片</h2>
<p><img src="<%# HeaderUrl %>" alt="" /></p>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>" enctype="multipart/form-data">
	<input type="hidden" name="VerityId" value="<%# VerityId %>" />
	<input type="hidden" name="Class" value="Personal" />
	<input type="hidden" name="Command" value="SetHeader" />
	<p>图片（不大于 500 KB）：<input type="file" name="Header" /></p>
	<p>裁剪位置：上 <input type="text" name="HeaderTop" value="0" /> 左 <input type="text" name="HeaderLeft" value="0" /></p>
	<p><input type="submit" value="上传头像" /></p>
</form>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
	<input type="hidden" name="VerityId" value="<%# VerityId %>" />
	<input type="hidden" name="Class" value="Personal" />
	<input type="hidden" name="Command" value="RemoveHeader" />
	<p><input type="submit" value="取消头像" /></p>
</form>
</asp:Content>
