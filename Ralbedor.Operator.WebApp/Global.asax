<%@ Application Inherits="Ralbedor.Operator.WebApp.MvcApplication" Language="C#" %>
