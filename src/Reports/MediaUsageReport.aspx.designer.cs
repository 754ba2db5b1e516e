namespace ImageVault.EPiServer.UI.Reports
{
	public partial class MediaUsageReport
	{
		protected global::System.Web.UI.WebControls.CheckBox SelectionRegion_SearchWasteBasket;

		protected global::System.Web.UI.WebControls.CheckBox SelectionRegion_SearchHistoricalVersions;

		protected global::System.Web.UI.WebControls.DropDownList SelectionRegion_LanguageSelector;

		protected global::System.Web.UI.HtmlControls.HtmlInputText selectMediaID;

		protected global::System.Web.UI.WebControls.Button buttonShowReport;

		protected global::System.Web.UI.WebControls.DropDownList PageSizeSelector;

		protected global::System.Web.UI.WebControls.Literal NumberOfHits;

		protected global::System.Web.UI.WebControls.GridView reportGrid;
	}
}
