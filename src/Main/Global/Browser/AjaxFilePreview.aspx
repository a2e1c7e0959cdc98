<%@ Page Language="C#" Inherits="Main_Global_Browser_AjaxFilePreview" %>
<h3><%# HttpUtility.HtmlEncode(TheFile.GetString("Name")) %></h3>
<div id="preview"><%# TheFile["PreviewHTML"] %></div>
<p>位置：<%# TheFile["AtPath"] %></p>
<p>标签：<%# TheFile["Tags"] %></p>
<p>说明：<%# HttpUtility.HtmlEncode(TheFile.GetString("Remark")) %></p>
<p>分享地址：<input type="text" readonly="readonly" value="<%# TheFile["ShareUrl"] %>" /></p>
<p>嵌入代码：<input type="text" readonly="readonly" value="<%# HttpUtility.HtmlAttributeEncode(TheFile.GetString("ShareHTML")) %>" /></p>
<p><a href="<%# ResolveUrl("~/Download/") %><%# TheFile["FileId"] %>.ldd">下载</a></p>
<ul>
<asp:Repeater ID="rAttributes" runat="server"><ItemTemplate>
	<li><%# Eval("AttributeName") %>：<%# Eval("AttributeValue") %></li>
</ItemTemplate></asp:Repeater>
</ul>
