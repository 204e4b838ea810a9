<%@ Application Inherits="MTUSDK.WEBAPI.WebApiApplication" Language="C#" %>
