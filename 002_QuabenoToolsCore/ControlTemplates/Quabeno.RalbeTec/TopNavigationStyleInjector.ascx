<%@ Control Language="C#" Inherits="Quabeno.RalbeTec.Controls.TopNavigationStyleInjector, Quabeno.RalbeTec" %>
