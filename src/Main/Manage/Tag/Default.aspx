<%@ Page Language="C#" Inherits="Main_Manage_Tag_Default" MasterPageFile="~/Main/Master/hucMain.master" %>
<%@ Register TagPrefix="uc" TagName="hucManage" Src="~/Main/Master/hucManage.ascx" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<uc:hucManage ID="hucManage" runat="server" Selected="Tag" />
<h2>标签</h2>
<form method="get" action="Default.aspx">
关键字：<input type="text" name="Keyword" value="<%# Keyword %>" />
首字母：<input type="text" name="Code" value="<%# Code %>" size="2" />
<input type="submit" value="查找" />
<a href="Form.aspx">添加新标签</a>
</form>
<p>
<a href="Default.aspx?Code=A">A</a> <a href="Default.aspx?Code=B">B</a> <a href="Default.aspx?Code=C">C</a> <a href="Default.aspx?Code=D">D</a>
<a href="Default.aspx?Code=E">E</a> <a href="Default.aspx?Code=F">F</a> <a href="Default.aspx?Code=G">G</a> <a href="Default.aspx?Code=H">H</a>
<a href="Default.aspx?Code=I">I</a> <a href="Default.aspx?Code=J">J</a> <a href="Default.aspx?Code=K">K</a> <a href="Default.aspx?Code=L">L</a>
<a href="Default.aspx?Code=M">M</a> <a href="Default.aspx?Code=N">N</a> <a href="Default.aspx?Code=O">O</a> <a href="Default.aspx?Code=P">P</a>
<a href="Default.aspx?Code=Q">Q</a> <a href="Default.aspx?Code=R">R</a> <a href="Default.aspx?Code=S">S</a> <a href="Default.aspx?Code=T">T</a>
<a href="Default.aspx?Code=U">U</a> <a href="Default.aspx?Code=V">V</a> <a href="Default.aspx?Code=W">W</a> <a href="Default.aspx?Code=X">X</a>
<a href="Default.aspx?Code=Y">Y</a> <a href="Default.aspx?Code=Z">Z</a> <a href="Default.aspx">全部</a>
</p>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# SXCL.Current.VerityId() %>" />
<input type="hidden" name="Class" value="Manage.Tag" />
<input type="hidden" name="Command" value="Delete" />
<input type="hidden" name="ReturnUrl" value="<%# ReturnUrl %>" />
<table>
<tr><th></th><th>标签</th><th>同义词</th><th>操作</th></tr>
<asp:Repeater ID="rTags" runat="server">
<ItemTemplate>
<tr>
<td><input type="checkbox" name="TagId" value="<%# Eval("TagId") %>" /></td>
<td><%# Eval("Name") %></td>
<td><%# Eval("Synonym") %></td>
<td><a href="Form.aspx?TagId=<%# Eval("TagId") %>">修改同义词</a></td>
</tr>
</ItemTemplate>
</asp:Repeater>
</table>
<input type="submit" value="删除选中的标签" />
</form>
<div class="pages"><%# PagesHTML %></div>
</asp:Content>
