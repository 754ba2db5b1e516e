<%@ Application Language="C#" %>
<script runat="server">
	// The host's start: the EPiServer stand-in's initialization engine runs the add-on's modules.
	protected void Application_Start(object sender, EventArgs e)
	{
		new EPiServer.Framework.Initialization.InitializationEngine().Initialize();
	}

	// Stand-in of sign-in: the user name from HTTP Basic authentication, with no password check, and the roles
	// from the appSetting "roles:{name}"; anonymous otherwise.
	protected void Application_AuthenticateRequest(object sender, EventArgs e)
	{
		var header = Request.Headers["Authorization"];
		if (header == null || !header.StartsWith("Basic "))
		{
			return;
		}
		var name = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(':')[0];
		var roles = (ConfigurationManager.AppSettings["roles:" + name] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		Context.User = new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity(name, "Basic"), roles);
	}
</script>
