<%@ Application Inherits="TeldeRen.GlobalApplication" Language="C#" %>
