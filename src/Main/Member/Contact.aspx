<%@ Page Language="C#" Inherits="Main_Member_Contact" MasterPageFile="~/Main/Master/hucMain.master" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<h2>如何成为注册用户</h2>
<div class="contact"><%# Contact %></div>
<%# JoinIn ? "<p><a href=\"JoinIn.aspx\">注册新用户</a></p>" : "" %>
</asp:Content>
