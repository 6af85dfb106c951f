<%@ Application Inherits="Quabeno.Example.Host.Global" Language="C#" %>
