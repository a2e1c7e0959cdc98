<%@ Page Language="C#" Inherits="_Default" MasterPageFile="~/Main/Master/hucMain.master" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<div id="toolbar">
	<form method="get" action="Default.aspx" style="display:inline">
		<input type="hidden" name="Mode" value="1" />关键字 <input type="text" name="Keyword" /> 标签 <input type="text" name="Tags" />
		<select name="Type"><option value="0">全部</option><option value="1">图像</option><option value="2">音频</option><option value="3">视频</option><option value="4">文档</option><option value="5">程序</option><option value="6">其它</option></select> <input type="submit" value="搜索" />
	</form>
	┊ <a href="javascript:goFolderCreate();">新建文件夹</a>
	┊ <a href="javascript:goFileUpload();">上传文件</a>
	┊ <form method="post" action="<%= ResolveUrl("~/Command.ashx") %>" style="display:inline" onsubmit="return doShort(this);"><input type="hidden" name="VerityId" value="<%= SXCL.Current.VerityId() %>" /><input type="hidden" name="Class" value="Resource.Resource" /><input type="hidden" name="Command" value="Short" /><input type="hidden" name="ResourceType" value="2" />快速访问 <input type="text" name="ResourceId" /> <input type="submit" value="转到" /></form>
	┊ 剪贴板：<span id="clipboard" dataOfClipMode="<%# ClipMode %>" dataOfClipNodeId="<%# ClipNodeId %>"><%# ClipMode == "1" ? "剪切" : (ClipMode == "2" ? "复制" : "空") %> <%# ClipCount %> 个资源</span>
	┊ <a href="javascript:doClipboard('Cut');">剪切</a> <a href="javascript:doClipboard('Copy');">复制</a> <a href="javascript:doTask('Paste');">粘贴</a> <a href="javascript:doTask('Move');">移动</a> <a href="javascript:doTask('Delete');">删除</a> <a href="javascript:doRotate('TurnLeft');">左旋转</a> <a href="javascript:doRotate('TurnRight');">右旋转</a>
	┊ <a href="javascript:goFileForm('AjaxFileRename');">重命名</a> <a href="javascript:goFileForm('AjaxFileAttribute');">扩展属性</a> <a href="javascript:goFileForm('AjaxFileTags');">标签</a>
	<div id="taskStatus" style="display:none"></div>
</div>
<div id="tree">
	<div class="root"><%# RootNode %> <a href="Default.aspx">全部资源</a> (<%# RootNodeChilds %>)</div>
	<ul id="treeNodes">
<asp:Repeater ID="rTreeNodes" runat="server"><ItemTemplate>
		<li id="node_<%# Eval("ResourceId") %>_<%# Eval("ResourceType") %>" class="share<%# Eval("IconUrl") %>">
			<a href="javascript:goNode(<%# Eval("StorageId") %>,<%# Eval("FolderId") %>,<%# Eval("ResourceId") %>,<%# Eval("ResourceType") %>,<%# Eval("CanPassword") %>);" title="<%# Eval("Name") %>"><%# Eval("SortName") %></a> (<%# Eval("Childs") %>)
			<ul></ul>
		</li>
</ItemTemplate></asp:Repeater>
	</ul>
</div>
<div id="list" class="mode<%# ListViewMode %>">
	<div id="listCount">共 <%# ListViewCount %> 个项目</div>
	<ul id="listItems">
<asp:Repeater ID="rListItems" runat="server"><ItemTemplate>
		<li class="item share<%# Eval("ShareIcon") %>">
			<span class="icon"><img src="<%# Eval("IconUrl") %>" alt="" /></span>
			<span class="manage"><%# Eval("Manage") %><%# Eval("ResourceType").ToString() == "3" ? "<a href=\"Download/" + Eval("ResourceId") + ".ldd\">下载</a>" : "" %></span>
			<span class="last"><%# Eval("Last") %></span>
			<span class="owner"><%# HttpUtility.HtmlEncode(Eval("OwnerName").ToString()) %></span>
			<span class="title"><a href="javascript:goItem(<%# Eval("ResourceId") %>,<%# Eval("ResourceType") %>,<%# Eval("StorageId") %>);"><%# Eval("SubName") %></a> <span class="tooltip"><%# Eval("Tooltip") %></span></span>
		</li>
</ItemTemplate></asp:Repeater>
		<%# PageNext %>
	</ul>
</div>
<script type="text/javascript">var Anonymous = <%# Anonymous.ToString().ToLower() %>; doNodePath('<%# NodePath %>');</script>
</asp:Content>
