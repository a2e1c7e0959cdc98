<%@ Page Language="C#" Inherits="Main_Global_Browser_AjaxFileTags" %>
<h3>文件标签</h3>
<ul>
<asp:Repeater ID="rTags" runat="server"><ItemTemplate>
	<li><%# Eval("TagName") %>
		<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>" style="display:inline">
			<input type="hidden" name="VerityId" value="<%# VerityId %>" />
			<input type="hidden" name="Class" value="Resource.File" />
			<input type="hidden" name="Command" value="Tags" />
			<input type="hidden" name="FileId" value="<%# FileId %>" />
			<input type="hidden" name="SetTag" value="<%# Eval("TagName") %>_1" />
			<input type="submit" value="删除" />
		</form>
	</li>
</ItemTemplate></asp:Repeater>
</ul>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>" onsubmit="this.SetTag.value = this.TagName.value + '_2';">
	<input type="hidden" name="VerityId" value="<%# VerityId %>" />
	<input type="hidden" name="Class" value="Resource.File" />
	<input type="hidden" name="Command" value="Tags" />
	<input type="hidden" name="FileId" value="<%# FileId %>" />
	<input type="hidden" name="SetTag" value="" />
	添加标签：<input type="text" name="TagName" /> <input type="submit" value="添加" />
</form>
