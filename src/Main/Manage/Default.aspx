<%@ Page Language="C#" Inherits="Main_Manage_Default" MasterPageFile="~/Main/Master/hucMain.master" %>
<%@ Register TagPrefix="uc" TagName="hucManage" Src="~/Main/Master/hucManage.ascx" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<uc:hucManage ID="hucManage" runat="server" Selected="Manage" />
<h2>系统信息 - <%# SystemName %></h2>
<h3>授权信息</h3>
<table>
<tr><td>授权文件数</td><td><%# Serial["Files"] %></td></tr>
<tr><td>授权用户数</td><td><%# Serial["Users"] %></td></tr>
<tr><td>图像</td><td><%# Serial["Image"] %></td></tr>
<tr><td>音视频</td><td><%# Serial["Media"] %></td></tr>
<tr><td>文档</td><td><%# Serial["Document"] %></td></tr>
<tr><td>程序</td><td><%# Serial["Software"] %></td></tr>
<tr><td>到期时间</td><td><%# Serial["Expria"] %></td></tr>
</table>
<h3>系统统计</h3>
<table>
<tr><td>网络硬盘</td><td><%# GlobalStat["Storages"] %></td></tr>
<tr><td>文件夹</td><td><%# GlobalStat["Folders"] %></td></tr>
<tr><td>文件</td><td><%# GlobalStat["Files"] %></td></tr>
<tr><td>用户</td><td><%# GlobalStat["Users"] %></td></tr>
<tr><td>标签</td><td><%# GlobalStat["Tags"] %></td></tr>
<tr><td>总空间</td><td><%# SXCL.Base.ToSize(GlobalStat.GetLong("Capacitys")) %></td></tr>
<tr><td>已用空间</td><td><%# SXCL.Base.ToSize(GlobalStat.GetLong("Useds")) %></td></tr>
<tr><td>可用空间</td><td><%# SXCL.Base.ToSize(GlobalStat.GetLong("Useable")) %></td></tr>
<tr><td>图像/音频/视频/文档/程序/其它</td><td><%# GlobalStat.GetInt("Type1") %> / <%# GlobalStat.GetInt("Type2") %> / <%# GlobalStat.GetInt("Type3") %> / <%# GlobalStat.GetInt("Type4") %> / <%# GlobalStat.GetInt("Type5") %> / <%# GlobalStat.GetInt("Type6") %></td></tr>
<tr><td>匿名共享/共享/私有文件</td><td><%# GlobalStat.GetInt("Share0") %> / <%# GlobalStat.GetInt("Share1") %> / <%# GlobalStat.GetInt("Share2") %></td></tr>
</table>
<h3>最近七天上传</h3>
<table>
<asp:Repeater ID="rUploadWeek" runat="server" DataSource='<%# UploadWeek.ToDataTable("UploadWeek") %>'><ItemTemplate><tr><td><%# Eval("Week") %></td><td><%# Eval("Files") %></td></tr></ItemTemplate></asp:Repeater>
</table>
<p>
<a href="Config/Default.aspx">系统配置</a> | <a href="Config/MachineId.aspx">机器码</a> |
<a href="Storage/Default.aspx">网络硬盘</a> | <a href="Grade/Default.aspx">用户分组</a> |
<a href="Extension/Default.aspx">文件类型</a> | <a href="Extand/Default.aspx">用户扩展属性</a> |
<a href="Attribute/Default.aspx">文件扩展属性</a> | <a href="Tag/Default.aspx">标签</a> |
<a href="Arrest/ArrestIP.aspx">限制 IP</a> | <a href="Arrest/ArrestUrl.aspx">外链 Url</a> |
<a href="Log/Default.aspx">系统日志</a> | <a href="Action/Default.aspx">操作日志</a> |
<a href="../User/Default.aspx">用户管理</a>
</p>
</asp:Content>
