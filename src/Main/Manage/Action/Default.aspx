<%@ Page Language="C#" Inherits="Main_Manage_Action_Default" MasterPageFile="~/Main/Master/hucMain.master" %>
<%@ Register TagPrefix="uc" TagName="hucManage" Src="~/Main/Master/hucManage.ascx" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<uc:hucManage ID="hucManage" runat="server" Selected="Action" />
<h2>操作日志 - <%# Username %> <%# ActionName %> <%# ResourceTypeName %></h2>
<form id="fFilter" method="get" action="Default.aspx">
用户编号：<input type="text" name="UserId" value="<%# Request.Params["UserId"] %>" size="6" />
操作：<select name="ActionId">
<option value="0">- 全部操作 -</option>
<option value="1">新建文件夹</option><option value="2">上传</option><option value="3">编辑</option>
<option value="5">修改</option><option value="6">移动</option><option value="8">共享</option>
<option value="9">下载</option><option value="10">删除</option><option value="11">预览</option>
</select>
资源：<select name="ResourceType"><option value="0">- 全部资源 -</option><option value="2">- 文件夹 -</option><option value="3">- 文件 -</option></select>
从 <input type="text" name="StartDate" value="<%# StartDate %>" size="10" />
到 <input type="text" name="EndDate" value="<%# EndDate %>" size="10" />
<input type="submit" value="查询" />
</form>
<script type="text/javascript">
document.getElementById("fFilter").ActionId.value = "<%# ActionId %>";
document.getElementById("fFilter").ResourceType.value = "<%# ResourceType %>";
</script>
<table>
<tr><th>时间</th><th>用户</th><th>操作</th><th>资源</th><th>内容</th></tr>
<asp:Repeater ID="rActions" runat="server">
<ItemTemplate>
<tr>
<td><%# Eval("First") %></td>
<td><a href="Default.aspx?UserId=<%# Eval("UserId") %>&amp;ActionId=<%# ActionId %>&amp;ResourceType=<%# ResourceType %>&amp;StartDate=<%# StartDate %>&amp;EndDate=<%# EndDate %>"><%# Eval("Username") %></a></td>
<td><%# TeldeRen.Db.Manage.Dictionary.Value("ActionType", SXCL.Base.ToInt(Eval("ActionId"))) %></td>
<td><%# SXCL.Base.ToInt(Eval("ResourceType")) == 3 ? "文件" : "文件夹" %></td>
<td><%# Eval("Text") %></td>
</tr>
</ItemTemplate>
</asp:Repeater>
</table>
<div class="pages"><%# PagesHTML %></div>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# SXCL.Current.VerityId() %>" />
<input type="hidden" name="Class" value="Resource.Log" />
<input type="hidden" name="Command" value="Clear" />
<input type="submit" value="清空操作日志" />
</form>
</asp:Content>
