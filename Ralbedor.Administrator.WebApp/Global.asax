<%@ Application Inherits="Ralbedor.Administrator.WebApp.MvcApplication" Language="C#" %>
