/*
 * Adds a single ImageVault menu item at /global/imagevault that opens a page resource from this
 * assembly.
 */
using EPiServer.Security;
using EPiServer.Shell.Navigation;

using System.Collections.Generic;

namespace ImageVault.EPiServer.UI.Providers
{
	[MenuProvider]
	class OnlineCenterMenuProvider : IMenuProvider
	{
		public IEnumerable<MenuItem> GetMenuItems()
		{
			var onlineCenterMenuItem = new UrlMenuItem("ImageVault", "/global/imagevault", global::EPiServer.Shell.Paths.ToResource(this.GetType().Assembly, "OnlineCenterMenu.aspx"))
			{
				// Checked per request, so users without edit access don't see the item.
				IsAvailable = (request) => PrincipalInfo.HasEditAccess
			};
			return new MenuItem[] { onlineCenterMenuItem };

		}

	}
}
