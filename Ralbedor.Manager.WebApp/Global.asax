<%@ Application Inherits="Ralbedor.Manager.WebApp.MvcApplication" Language="C#" %>
