/*
 * Builds a report page that lists content using the given media IDs, grouped by status. Clicking
 * Show report, or opening the page with a mediaItemId query value, sets the language filter and
 * runs one content iterator per status. Each hit is copied into a DataTable that is bound to a
 * paged, sortable grid. The table and sort expression are kept in ViewState, so paging, sorting
 * and page-size changes on later postbacks rebind without searching again. Waste-basket and
 * historical-version results are included only when their checkboxes are ticked.
 */
using System;
using System.Collections.Generic;
using System.Data;
// ReSharper disable once RedundantUsingDirective
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Specialized;

using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Localization;
using EPiServer.ServiceLocation;

using EPiServer.PlugIn;
using EPiServer.Shell.WebForms;
using EPiServer.Globalization;

using EPiServer.Data;
using System.Collections;
using ImageVault.EPiServer.UI.Common;


namespace ImageVault.EPiServer.UI.Reports
{
	[GuiPlugIn(
		Area = PlugInArea.ReportMenu,
		DisplayName = "DisplayName",
		Description = "Description",
		Category = "Category",
		UrlFromModuleFolder = "Reports/MediaUsageReport.aspx",
		LanguagePath = "/Report/MediaUsageReport",
		DefaultEnabled = false)]
	public partial class MediaUsageReport : WebFormsBase
	{
		/// <summary>
		/// Holds the table built during the current request; ContentTable falls back to it only
		/// while ViewState has no stored table.
		/// </summary>
		private DataTable _contentTable;

		private string _sortString;

		public StringDictionary UiStringDictionary { get; private set; }

		public IEnumerable<IContent> PublishedContent { get; private set; }

		public IEnumerable<IContent> UnpublishedContent { get; private set; }

		public IEnumerable<IContent> RemovedContent { get; private set; }

		public IEnumerable<IContent> BlockContent { get; private set; }

		public IEnumerable<IContent> VersionedContent { get; private set; }

		protected string IvScriptIncludes { get; private set; }

		protected string IvDialogUrl { get; private set; }


		/// <summary>
		/// Reads prefer ViewState, so after a report run, later postbacks get the stored table; the
		/// setter writes only the field, and buttonShowReport_OnClick copies the table into
		/// ViewState itself.
		/// </summary>
		public DataTable ContentTable
		{
			get
			{
				if (ViewState["ContentTable"] == null)
				{
					return _contentTable;
				}
				else
				{
					return ViewState["ContentTable"] as DataTable;
				}
			}
			set
			{
				_contentTable = value;
			}
		}

		public IContentVersionRepository VersionedRepository { get; private set; }

		/// <summary>
		/// As with ContentTable, ViewState wins over the field; reportGrid_OnSorting writes the
		/// ViewState entry directly, and that is what BindGrid reads.
		/// </summary>
		public string SortString
		{
			get
			{
				if (ViewState["SortString"] == null)
				{
					return _sortString;
				}
				else
				{
					return ViewState["SortString"] as string;
				}
			}
			set
			{
				_sortString = value;
			}
		}

		/// <summary>
		/// True when the request carries a non-empty mediaItemId query value, which makes OnLoad
		/// run the report straight away.
		/// </summary>
		public bool IsDirectLink
		{

			get
			{
				return !string.IsNullOrEmpty(HttpContext.Current.Request.QueryString["mediaItemId"]);
			}
		}


		public string IconUrl { get; set; }

		/// <summary>
		/// Strings and dialog settings are rebuilt on every request because they live in
		/// properties, not ViewState; the language list and the direct-link run happen only on the
		/// first, non-postback load.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			InitLocalizedStrings();

			InitImageVaultDialog();

			var sh = new ScriptHelper();
			this.IconUrl = VirtualPathUtility.Combine(sh.EPiServerCommonPath, "Images/reporticon.png");

			buttonShowReport.Text = UiStringDictionary["ShowReport"];
			PageSizeSelector.CssClass = "";

			if (!IsPostBack)
			{
				// The first entry uses -1 as its value, which SetSelectedLanguages reads as all
				// languages.
				SelectionRegion_LanguageSelector.Items.Clear();
				SelectionRegion_LanguageSelector.Items.Add(new ListItem
				{
					Text = UiStringDictionary["AllLanguages"],
					Value = "-1"
				});

				foreach (var item in ContentIteratorBase.AllLanguages)
				{
					SelectionRegion_LanguageSelector.Items.Add(new ListItem
					{
						Text = item.Name,
						Value = item.ID.ToString()
					});
				}

				// Query values prefill the same controls a user would set, then the click handler
				// is called directly so the report renders on first load.
				if (this.IsDirectLink)
				{
					SelectionRegion_SearchHistoricalVersions.Checked = ImageVault.Common.Lib.StringConverterUtil.ConvertToBool(HttpContext.Current.Request.QueryString["searchHistoricalVersions"], false);
					SelectionRegion_SearchWasteBasket.Checked = ImageVault.Common.Lib.StringConverterUtil.ConvertToBool(HttpContext.Current.Request.QueryString["searchWasteBasket"], false);
					this.selectMediaID.Value = HttpContext.Current.Request.QueryString["mediaItemId"];
					this.buttonShowReport_OnClick(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// A master page can only be assigned in PreInit or earlier, so it is set here rather than
		/// in OnLoad.
		/// </summary>
		protected override void OnPreInit(EventArgs e)
		{
			base.OnPreInit(e);
			MasterPageFile = UriSupport.ResolveUrlFromUIBySettings("MasterPages/EPiServerUI.master");
		}


		/// <summary>
		/// Any entry that isn't an integer becomes -1 instead of failing; for example, "12" gives
		/// 12 and "abc" gives -1.
		/// </summary>
		private int ParseMediaId(string inp)
		{
			int result;
			if (Int32.TryParse(inp, out result))
			{
				return result;
			}
			return -1;
		}

		private void InitLocalizedStrings()
		{
			UiStringDictionary = new StringDictionary
			{
				{ "Title", LocalizationService.Current.GetString("/Report/MediaUsageReport/Title") },
				{ "Description", LocalizationService.Current.GetString("/Report/MediaUsageReport/Description") },
				{ "Criterias", LocalizationService.Current.GetString("/Report/Criterias") },
				{ "MediaId", LocalizationService.Current.GetString("/Report/MediaUsageReport/MediaId") },
				{ "ShowReport", LocalizationService.Current.GetString("/Report/ShowReport") },
				{ "Pagination", LocalizationService.Current.GetString("/Report/Pagination") },
				{ "SearchWasteBasket", LocalizationService.Current.GetString("/Report/MediaUsageReport/SearchWasteBasket") },
				{ "SearchHistoricalVersions", LocalizationService.Current.GetString("/Report/MediaUsageReport/SearchHistoricalVersions") },
				{ "Language", LocalizationService.Current.GetString("/Report/MediaUsageReport/Language") },
				{ "AllLanguages", LocalizationService.Current.GetString("/Report/MediaUsageReport/AllLanguages") },
				{ "NumberOfHits", LocalizationService.Current.GetString("/Report/MediaUsageReport/NumberOfHits") },
				{ "NameColumn", LocalizationService.Current.GetString("/Report/MediaUsageReport/NameColumn") },
				{ "StatusColumn", LocalizationService.Current.GetString("/Report/MediaUsageReport/StatusColumn") },
				{ "LastChangedColumn", LocalizationService.Current.GetString("/Report/MediaUsageReport/LastChangedColumn") },
				{ "ChangedByColumn", LocalizationService.Current.GetString("/Report/MediaUsageReport/ChangedByColumn") },
				{ "Published", LocalizationService.Current.GetString("/Report/MediaUsageReport/Published") },
				{ "Unpublished", LocalizationService.Current.GetString("/Report/MediaUsageReport/Unpublished") },
				{ "Removed", LocalizationService.Current.GetString("/Report/MediaUsageReport/Removed") },
				{ "Block", LocalizationService.Current.GetString("/Report/MediaUsageReport/Block") },
				{ "OldVersion", LocalizationService.Current.GetString("/Report/MediaUsageReport/OldVersion") },
				{ "VerboseDescription", LocalizationService.Current.GetString("/Report/MediaUsageReport/VerboseDescription") }
			};
		}

		/// <summary>
		/// Must run after PerformSearch, because it reads the content lists the search fills; it
		/// replaces ContentTable and resets paging to the first page.
		/// </summary>
		private void CreateAndPopulateGridView()
		{
			// Resolved here because GetLastChanged and GetChangedBy, called for every row below,
			// read it.
			VersionedRepository = ServiceLocator.Current.GetInstance<IContentVersionRepository>();

			reportGrid.AllowPaging = true;
			// The selector value is parsed as an integer, so every page-size option must be
			// numeric.
			reportGrid.PageSize = Int32.Parse(PageSizeSelector.SelectedValue);
			reportGrid.PageIndex = 0;
			reportGrid.PagerStyle.CssClass = "epipager";

			// Name holds link markup, and LastChanged is typed as DateTime so the default view
			// sorts it by date rather than as text.
			ContentTable = new DataTable();
			ContentTable.Columns.Add(new DataColumn("Name"));
			ContentTable.Columns.Add(new DataColumn("Status"));
			ContentTable.Columns.Add(new DataColumn("LastChanged", typeof(DateTime)));
			ContentTable.Columns.Add(new DataColumn("ChangedBy"));
			ContentTable.Columns.Add(new DataColumn("Language"));

			// Rows are appended in this status order; lists left null, such as removed content or
			// old versions when their boxes are unchecked, add nothing.
			AddContentToGrid(UiStringDictionary["Published"], PublishedContent);
			AddContentToGrid(UiStringDictionary["Unpublished"], UnpublishedContent);
			AddContentToGrid(UiStringDictionary["Removed"], RemovedContent);
			AddContentToGrid(UiStringDictionary["Block"], BlockContent);
			AddContentToGrid(UiStringDictionary["OldVersion"], VersionedContent);

			BindGrid();
		}

		private void AddContentToGrid(string status, IEnumerable<IContent> content)
		{
			if (content == null) { return; }

			foreach (var item in content)
			{
				var row = ContentTable.NewRow();
				// Both the edit URL and the name are HTML-encoded before being wrapped in a link
				// that opens in a new window.
				row["Name"] = string.Format("<a href=\"{0}\" target=\"_blank\">{1}</a>", HttpUtility.HtmlEncode(item.EditUrl()), HttpUtility.HtmlEncode(item.Name));
				row["Status"] = status;
				row["LastChanged"] = GetLastChanged(item);
				row["ChangedBy"] = GetChangedBy(item);
				row["Language"] = item.LanguageName();
				ContentTable.Rows.Add(row);
			}
		}

		/// <summary>
		/// Languages are set first so the selection is in place before any iterator is constructed;
		/// each status then gets its own iterator over the same parsed ID list.
		/// </summary>
		private void PerformSearch()
		{
			SetSelectedLanguages();

			// Empty entries are dropped before parsing; for example, "12,,7,x" yields 12, 7 and
			// -1.
			var mediaIds = (this.selectMediaID.Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)).Select(ParseMediaId).ToList();

			PublishedContent = new PublishedContentIterator(mediaIds).FilteredList;
			UnpublishedContent = new UnpublishedContentIterator(mediaIds).FilteredList;
			BlockContent = new BlockContentIterator(mediaIds).FilteredList;

			if (SelectionRegion_SearchWasteBasket.Checked)
			{
				RemovedContent = new RemovedContentIterator(mediaIds).FilteredList;
			}
			if (SelectionRegion_SearchHistoricalVersions.Checked)
			{
				VersionedContent = new VersionedContentIterator(mediaIds).FilteredList;
			}
		}

		/// <summary>
		/// Shared by the first run, paging, sorting and page-size changes; it applies the current
		/// sort string to the table's default view before binding, and styles the header only after
		/// DataBind has created the header row.
		/// </summary>
		private void BindGrid()
		{
			SetHeaderTextLanguage();
			ContentTable.DefaultView.Sort = SortString;
			reportGrid.DataSource = ContentTable;
			reportGrid.DataBind();
			SetSortHeaderStyle();
		}

		/// <summary>
		/// These indices expect the grid's first five columns to be name, status, last changed,
		/// changed by and language.
		/// </summary>
		private void SetHeaderTextLanguage()
		{
			reportGrid.Columns[0].HeaderText = UiStringDictionary["NameColumn"];
			reportGrid.Columns[1].HeaderText = UiStringDictionary["StatusColumn"];
			reportGrid.Columns[2].HeaderText = UiStringDictionary["LastChangedColumn"];
			reportGrid.Columns[3].HeaderText = UiStringDictionary["ChangedByColumn"];
			reportGrid.Columns[4].HeaderText = UiStringDictionary["Language"];
		}

		private void InitImageVaultDialog()
		{
			var sh = new ScriptHelper();

			IvScriptIncludes =
				sh.GenerateScriptForSource("scripts/json2.js") +
				sh.GenerateScriptForSource("Scripts/imagevault-client-script/scripts/client.min.js") +
				sh.GenerateScriptForSource("Scripts/imagevault.uicallback.js");

			IvDialogUrl = sh.GetImageVaultUiInsertUrl(ContentLanguage.PreferredCulture.Name);
		}

		/// <summary>
		/// Prefers the saved time of the version loaded for the item's content link, then the
		/// item's own change tracking, and otherwise a constant date, so the typed column always
		/// gets a value.
		/// </summary>
		private DateTime GetLastChanged(IContent content)
		{
			var contentVersion = VersionedRepository.Load(content.ContentLink);
			if (contentVersion != null)
			{
				return contentVersion.Saved;
			}
			var trackable = content as IChangeTrackable;
			if (trackable != null)
			{
				return trackable.Saved;
			}
			return new DateTime(1900, 1, 1);
		}

		/// <summary>
		/// Uses the same fallback order as GetLastChanged, loading the version again, and returns
		/// "-" when neither source is available.
		/// </summary>
		private string GetChangedBy(IContent content)
		{
			var contentVersion = VersionedRepository.Load(content.ContentLink);
			if (contentVersion != null)
			{
				return contentVersion.SavedBy;
			}
			var trackable = content as IChangeTrackable;
			if (trackable != null)
			{
				return trackable.ChangedBy;
			}
			return "-";
		}

		/// <summary>
		/// Returns the index of the table column whose name equals the stored sorted column name,
		/// or -1 when none does; the ViewState entry must not be null when this is called.
		/// </summary>
		private int GetSortedColumnIndex()
		{
			for (int i = 0; i < ContentTable.Columns.Count; i++)
			{
				if (ContentTable.Columns[i].ColumnName == ViewState["SortedColumnName"].ToString())
				{
					return i;
				}
			}

			return -1;
		}

		private void SetSortHeaderStyle()
		{
			if (SortString == null || ViewState["SortedColumnName"] == null) { return; }

			// A sort string ending in DESC gets the descending class and anything else the
			// ascending one; for example, "LastChanged DESC" marks that header cell as descending.
			reportGrid.HeaderRow.Cells[GetSortedColumnIndex()].CssClass = SortString.EndsWith("DESC") ? "episortdescending" : "episortascending";
		}

		/// <summary>
		/// Returns the number of content items in the report.
		/// </summary>
		/// <returns></returns>
		protected int GetTotalContentCount()
		{
			// ContentTable is null until a report has run, so the count is 0 then.
			if (ContentTable != null)
			{
				return ContentTable.Rows.Count;
			}
			return 0;
		}

		/// <summary>
		/// Reads the language dropdown: -1 means all known languages, and any other value loads
		/// that single language branch by ID.
		/// </summary>
		protected void SetSelectedLanguages()
		{
			var selectedLanguageBranchID = int.Parse(this.SelectionRegion_LanguageSelector.SelectedItem.Value);

			var languageBranchRepository = ServiceLocator.Current.GetInstance<ILanguageBranchRepository>();
			IEnumerable<LanguageBranch> selectedLanguages;

			if (selectedLanguageBranchID != -1)
			{
				selectedLanguages = new List<LanguageBranch> { languageBranchRepository.Load(selectedLanguageBranchID) };
			}
			else
			{
				selectedLanguages = ContentIteratorBase.AllLanguages;
			}

			// The selection is stored on ContentIteratorBase rather than passed to each iterator.
			ContentIteratorBase.SelectedLanguages = selectedLanguages;
		}

		/// <summary>
		/// Clears the stored table and sort state first, so the getters return this run's new table
		/// and no sort. Then it searches, builds the grid, shows the hit count and saves the table
		/// for later postbacks.
		/// </summary>
		protected void buttonShowReport_OnClick(object sender, EventArgs e)
		{
			ViewState["ContentTable"] = null;
			ViewState["SortString"] = null;
			ViewState["SortedColumnName"] = null;

			PerformSearch();
			CreateAndPopulateGridView();

			NumberOfHits.Visible = true;
			NumberOfHits.Text = string.Format("{0}: {1}", UiStringDictionary["NumberOfHits"], GetTotalContentCount());

			ViewState.Add("ContentTable", ContentTable);
		}

		/// <summary>
		/// Rebinds from the table kept in ViewState; changing pages runs no new search.
		/// </summary>
		protected void reportGrid_OnPageIndexChanging(object sender, GridViewPageEventArgs e)
		{
			reportGrid.PageIndex = e.NewPageIndex;
			BindGrid();
		}

		protected void PageSizeSelector_OnSelectedIndexChanged(object sender, EventArgs e)
		{
			// Ignored until a report has produced a table, since there is nothing to rebind before
			// that.
			if (ContentTable != null)
			{
				var list = sender as DropDownList;

				if (list != null)
				{
					reportGrid.PageSize = int.Parse(list.SelectedValue);
					BindGrid();
				}
			}
		}

		/// <summary>
		/// Builds an expression such as "Name ASC"; if it equals the current one, the direction is
		/// flipped, so a current "Name ASC" plus an ascending event gives "Name DESC".
		/// </summary>
		protected void reportGrid_OnSorting(object sender, GridViewSortEventArgs e)
		{
			var dir = e.SortDirection == SortDirection.Ascending ? "ASC" : "DESC";
			var sortExpression = e.SortExpression + " " + dir;
			if (sortExpression == SortString)
			{
				if (e.SortDirection == SortDirection.Ascending)
				{
					sortExpression = e.SortExpression + " DESC";
				}
				else
				{
					sortExpression = e.SortExpression + " ASC";
				}
			}
			// Written straight to ViewState so that SortString, read in BindGrid below, already
			// sees the new value in this request.
			ViewState["SortString"] = sortExpression;
			ViewState["SortedColumnName"] = e.SortExpression;
			BindGrid();
		}
	}
}
