<%@ Page Language="C#" Inherits="Quabeno.RalbeTec.Pages.DownloadConfig, Quabeno.RalbeTec" %>
