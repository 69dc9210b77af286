<%@ Application Codebehind="Global.asax.cs" Inherits="ProyectoCalidad.WebUI.MvcApplication" Language="C#" %>
