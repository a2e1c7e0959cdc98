<%@ Control Language="C#" Inherits="Main_Master_hucPersonal" %>
<ul class="navigate">
	<li class="<%# Navigate["Default"] %>"><a href="<%# Virtual %>Main/Personal/Default.aspx">个人首页</a></li>
	<li class="<%# Navigate["Base"] %>"><a href="<%# Virtual %>Main/Personal/Base.aspx">基础资料</a></li>
	<li class="<%# Navigate["Safe"] %>"><a href="<%# Virtual %>Main/Personal/Safe.aspx">密码安全</a></li>
	<li class="<%# Navigate["Header"] %>"><a href="<%# Virtual %>Main/Personal/Header.aspx">头像图片</a></li>
	<li class="<%# Navigate["Log"] %>"><a href="<%# Virtual %>Main/Personal/Log.aspx">操作日志</a></li>
</ul>
