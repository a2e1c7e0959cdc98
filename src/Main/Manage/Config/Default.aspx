<%@ Page Language="C#" Inherits="Main_Manage_Config_Default" MasterPageFile="~/Main/Master/hucMain.master" %>
<%@ Register TagPrefix="uc" TagName="hucManage" Src="~/Main/Master/hucManage.ascx" %>
<asp:Content ContentPlaceHolderID="cphBody" runat="server">
<uc:hucManage ID="hucManage" runat="server" Selected="Config" />
<h2>系统配置</h2>
<form id="fConfig" method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# VerityId %>" />
<input type="hidden" name="Class" value="Manage.Config" />
<input type="hidden" name="Command" value="Set" />
<table>
<tr><td>系统名称</td><td><input type="text" name="Name" /></td></tr>
<tr><td>主题</td><td><input type="text" name="Theme" /></td></tr>
<tr><td>开放注册</td><td><select name="JoinIn"><option value="True">是</option><option value="False">否</option></select></td></tr>
<tr><td>允许匿名浏览</td><td><select name="Ananyone"><option value="True">是</option><option value="False">否</option></select></td></tr>
<tr><td>允许搜索引擎</td><td><select name="Robots"><option value="True">是</option><option value="False">否</option></select></td></tr>
<tr><td>允许外部引用</td><td><select name="Reference"><option value="True">是</option><option value="False">否</option></select></td></tr>
<tr><td>记住帐号</td><td><select name="AnySignIn"><option value="True">是</option><option value="False">否</option></select></td></tr>
<tr><td>限制 IP 登录</td><td><select name="IPSignIn"><option value="True">是</option><option value="False">否</option></select></td></tr>
<tr><td>序列号</td><td><input type="text" name="SerialId" /></td></tr>
<tr><td>SMTP 服务器</td><td><input type="text" name="Smtp" /></td></tr>
<tr><td>发信邮箱</td><td><input type="text" name="Email" /></td></tr>
<tr><td>邮箱帐号</td><td><input type="text" name="Account" /></td></tr>
<tr><td>邮箱密码</td><td><input type="password" name="Password" /></td></tr>
<tr><td>单点登录</td><td><select name="SSO"><option value="True">是</option><option value="False">否</option></select></td></tr>
<tr><td>单点登录协议</td><td><input type="text" name="Protocol" /></td></tr>
<tr><td>单点登录地址</td><td><input type="text" name="SignInUrl" /></td></tr>
<tr><td>单点注册地址</td><td><input type="text" name="JoinInUrl" /></td></tr>
</table>
<input type="submit" value="保存配置" />
</form>
<script type="text/javascript">
(function () {
    var config = <%# ConfigJSON %>;
    var form = document.getElementById("fConfig");
    for (var key in config) {
        var input = form.elements[key];
        if (input) input.value = config[key];
    }
})();
</script>
<form method="post" action="<%= ResolveUrl("~/Command.ashx") %>">
<input type="hidden" name="VerityId" value="<%# VerityId %>" />
<input type="hidden" name="Class" value="Manage.Config" />
<input type="hidden" name="Command" value="Reset" />
<input type="submit" value="恢复默认配置" />
</form>
</asp:Content>
