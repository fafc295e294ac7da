<%@ Application Codebehind="Global.asax.cs" Inherits="CargoExchangeEway.WebApiApplication" Language="C#" %>
