<%@ WebService Language="C#" Class="Ralbedor.ExternalSystems.Service.TurnstileService, Ralbedor.ExternalSystems" %>
