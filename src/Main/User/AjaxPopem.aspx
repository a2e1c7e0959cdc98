<%@ Page Language="C#" Inherits="Main_User_AjaxPopem" %><%= Popem %>
