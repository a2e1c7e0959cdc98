<%@ Page Language="C#" Inherits="Main_Global_Ajax_AjaxUserbar" %>
<% if (TicketId == "0") { %>
	您好，游客 ┊ <a href="<%# SignInUrl %>">登录</a> ┊ <a href="<%# JoinInUrl %>"><%# JoinInText %></a>
<% } else { %>
	<img src="<%# Virtual + TicketHeader %>" width="24" height="24" alt="" />
	<span class="nick"><%# TicketUsername %></span>
	<span class="grade"><%# TicketGradeName %></span>
	<span class="popem"><%# TicketPopemName %></span> ┊
	<%# MyFolderLinks %>
	<a href="<%# Virtual %>Main/Personal/Default.aspx">个人中心</a> <%# ManageLinks %>
	<form id="fSignOut" method="post" action="<%# Virtual %>Command.ashx" style="display:inline">
		<input type="hidden" name="Class" value="Member" />
		<input type="hidden" name="Command" value="SignOut" />
		<input type="submit" value="退出登录" />
	</form>
<% } %>
	┊ <a href="<%# Virtual %>Default.aspx" dataOfNodePath="<%# NodePath %>">资源浏览</a>
