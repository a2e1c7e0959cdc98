<%@ Page Language="C#" Inherits="Main_Personal_Log" MasterPageFile="~/Main/Master/hucMain.master" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<h2>我的操作日志</h2>
<form method="get" action="Log.aspx">
	<select name="ResourceType">
		<option value="<%# ResourceType %>" selected="selected"><%# ResourceTypeName %></option>
		<option value="0">- 全部资源 -</option>
		<option value="2">- 文件夹 -</option>
		<option value="3">- 文件 -</option>
	</select>
	<select name="ActionId">
		<option value="<%# ActionId %>" selected="selected"><%# ActionName %></option>
		<option value="0">- 全部操作 -</option>
		<option value="1">创建文件夹</option>
		<option value="2">上传</option>
		<option value="3">修改</option>
		<option value="5">重命名/属性/标签</option>
		<option value="6">移动/粘贴</option>
		<option value="8">共享</option>
		<option value="9">下载</option>
		<option value="10">删除</option>
		<option value="11">预览</option>
	</select>
	从 <input type="text" name="StartDate" value="<%# StartDate %>" /> 到 <input type="text" name="EndDate" value="<%# EndDate %>" />
	<input type="submit" value="查询" />
</form>
<ul>
<asp:Repeater ID="rLogs" runat="server"><ItemTemplate>
	<li><%# Eval("First") %> <%# Eval("Username") %> <%# Eval("Text") %></li>
</ItemTemplate></asp:Repeater>
</ul>
<div class="pages"><%# PagesHTML %></div>
</asp:Content>
