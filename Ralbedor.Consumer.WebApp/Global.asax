<%@ Application Inherits="Ralbedor.Consumer.WebApp.MvcApplication" Language="C#" %>
