<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageVault.EPiServer.UI.OnlineCenterMenu" %>
<!DOCTYPE html>
<html>
<head><title>ImageVault</title></head>
<body style="margin:0">
	<iframe id="IvFrame" runat="server" style="border:0;width:100%;height:100vh"></iframe>
</body>
</html>
