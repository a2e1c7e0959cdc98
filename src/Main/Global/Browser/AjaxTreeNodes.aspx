<%@ Page Language="C#" Inherits="Main_Global_Browser_AjaxTreeNodes" %>
<asp:Repeater ID="rTreeNodes" runat="server"><ItemTemplate>
<li id="node_<%# Eval("ResourceId") %>_<%# Eval("ResourceType") %>" class="share<%# Eval("IconUrl") %>">
	<a href="javascript:goNode(<%# Eval("StorageId") %>,<%# Eval("FolderId") %>,<%# Eval("ResourceId") %>,<%# Eval("ResourceType") %>,<%# Eval("CanPassword") %>);" title="<%# Eval("Name") %>"><%# Eval("SortName") %></a> (<%# Eval("Childs") %>)
	<ul></ul>
</li>
</ItemTemplate></asp:Repeater>
