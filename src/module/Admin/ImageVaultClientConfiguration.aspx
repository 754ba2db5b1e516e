<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="~/episerver/cms/MasterPages/EPiServerUI.Master" Inherits="ImageVault.EPiServer.UI.Admin.ImageVaultClientConfiguration" %>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
	<h1><%= Translate("/imagevault/adminClientConfiguration/heading") %></h1>
	<p><label><%= Translate("/imagevault/adminClientConfiguration/sdkKey") %> <asp:TextBox ID="SdkKey" runat="server" /></label></p>
	<p><label><%= Translate("/imagevault/adminClientConfiguration/sdkSecret") %> <asp:TextBox ID="SdkSecret" runat="server" /></label></p>
	<p><label><%= Translate("/imagevault/adminClientConfiguration/coreAddress") %> <asp:TextBox ID="IvCoreAddress" runat="server" /></label></p>
	<p><label><%= Translate("/imagevault/adminClientConfiguration/defaultMediaUrlBase") %> <asp:TextBox ID="DefaultMediaUrlBase" runat="server" /></label></p>
	<p><label><asp:CheckBox ID="EnableClientCache" runat="server" /> <%= Translate("/imagevault/adminClientConfiguration/enableClientCache") %></label></p>
	<p><label><%= Translate("/imagevault/adminClientConfiguration/imageVaultUiUrl") %> <asp:TextBox ID="ImageVaultUiUrl" runat="server" /></label></p>
	<asp:Button ID="SaveButton" runat="server" Text="Save" />
</asp:Content>
