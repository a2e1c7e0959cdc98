<%@ Control Language="C#" Inherits="Main_Master_hucManage" %>
<ul class="navigate">
	<li class="<%# Navigate["Manage"] %>"><a href="<%# Virtual %>Main/Manage/Default.aspx">系统概况</a></li>
	<li class="<%# Navigate["Config"] %>"><a href="<%# Virtual %>Main/Manage/Config/Default.aspx">系统配置</a></li>
	<li class="<%# Navigate["Storage"] %>"><a href="<%# Virtual %>Main/Manage/Storage/Default.aspx">网络硬盘</a></li>
	<li class="<%# Navigate["Grade"] %>"><a href="<%# Virtual %>Main/Manage/Grade/Default.aspx">用户分组</a></li>
	<li class="<%# Navigate["Extension"] %>"><a href="<%# Virtual %>Main/Manage/Extension/Default.aspx">文件类型</a></li>
	<li class="<%# Navigate["Extand"] %>"><a href="<%# Virtual %>Main/Manage/Extand/Default.aspx">用户附加项</a></li>
	<li class="<%# Navigate["Attribute"] %>"><a href="<%# Virtual %>Main/Manage/Attribute/Default.aspx">文件扩展属性</a></li>
	<li class="<%# Navigate["Tag"] %>"><a href="<%# Virtual %>Main/Manage/Tag/Default.aspx">标签</a></li>
	<li class="<%# Navigate["ArrestIP"] %>"><a href="<%# Virtual %>Main/Manage/Arrest/ArrestIP.aspx">屏蔽 IP</a></li>
	<li class="<%# Navigate["ArrestUrl"] %>"><a href="<%# Virtual %>Main/Manage/Arrest/ArrestUrl.aspx">外链网址</a></li>
	<li class="<%# Navigate["Log"] %>"><a href="<%# Virtual %>Main/Manage/Log/Default.aspx">系统日志</a></li>
	<li class="<%# Navigate["Action"] %>"><a href="<%# Virtual %>Main/Manage/Action/Default.aspx">操作日志</a></li>
	<li class="<%# Navigate["User"] %>"><a href="<%# Virtual %>Main/User/Default.aspx">用户管理</a></li>
</ul>
