<%@ Page Language="C#" Inherits="Quabeno.TalviNia.Forms.DownloadFiles, Quabeno.TalviNia" %>
<%-- FilePoint: streams the chosen files of a share (?folder=<share>&files=<id>|<id>), one as itself, several as a zip. --%>
<!DOCTYPE html>
<html>
<head><title>FilePoint</title></head>
<body></body>
</html>
