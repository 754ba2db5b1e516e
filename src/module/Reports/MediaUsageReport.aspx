<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="~/episerver/cms/MasterPages/EPiServerUI.master" Inherits="ImageVault.EPiServer.UI.Reports.MediaUsageReport" %>
<asp:Content ContentPlaceHolderID="HeaderContentRegion" runat="server">
	<%= IvScriptIncludes %>
</asp:Content>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
	<h1><img src="<%= IconUrl %>" alt="" /> <%= UiStringDictionary["Title"] %></h1>
	<p><%= UiStringDictionary["Description"] %></p>
	<p><%= UiStringDictionary["VerboseDescription"] %></p>
	<fieldset data-ivdialogurl="<%= HttpUtility.HtmlAttributeEncode(IvDialogUrl) %>">
		<legend><%= UiStringDictionary["Criterias"] %></legend>
		<label><%= UiStringDictionary["Language"] %> <asp:DropDownList ID="SelectionRegion_LanguageSelector" runat="server" /></label>
		<label><%= UiStringDictionary["MediaId"] %> <input type="text" id="selectMediaID" runat="server" /></label>
		<asp:CheckBox ID="SelectionRegion_SearchWasteBasket" runat="server" /> <%= UiStringDictionary["SearchWasteBasket"] %>
		<asp:CheckBox ID="SelectionRegion_SearchHistoricalVersions" runat="server" /> <%= UiStringDictionary["SearchHistoricalVersions"] %>
		<label><%= UiStringDictionary["Pagination"] %>
			<asp:DropDownList ID="PageSizeSelector" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PageSizeSelector_OnSelectedIndexChanged">
				<asp:ListItem>5</asp:ListItem>
				<asp:ListItem>10</asp:ListItem>
				<asp:ListItem>25</asp:ListItem>
			</asp:DropDownList>
		</label>
		<asp:Button ID="buttonShowReport" runat="server" OnClick="buttonShowReport_OnClick" />
	</fieldset>
	<p><asp:Literal ID="NumberOfHits" runat="server" Visible="false" /></p>
	<asp:GridView ID="reportGrid" runat="server" AutoGenerateColumns="false" AllowSorting="true" OnSorting="reportGrid_OnSorting" OnPageIndexChanging="reportGrid_OnPageIndexChanging">
		<Columns>
			<asp:BoundField DataField="Name" SortExpression="Name" HtmlEncode="false" />
			<asp:BoundField DataField="Status" SortExpression="Status" />
			<asp:BoundField DataField="LastChanged" SortExpression="LastChanged" />
			<asp:BoundField DataField="ChangedBy" SortExpression="ChangedBy" />
			<asp:BoundField DataField="Language" SortExpression="Language" />
		</Columns>
	</asp:GridView>
</asp:Content>
