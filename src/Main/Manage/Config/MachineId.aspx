<%@ Page Language="C#" Inherits="Main_Manage_Config_MachineId" MasterPageFile="~/Main/Master/hucMain.master" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<h2>本机机器码</h2>
<p>机器码：<%# MachineId %></p>
</asp:Content>
