<%@ WebService Language="C#" Class="Ralbedor.ExternalSystems.Service.QMSService, Ralbedor.ExternalSystems" %>
