// Replacement for ImageVault's client SDK: the "imagevault.client" configuration section. Instance is the site
// config's section, else the one saved in ~/imagevault.client.config (read again when either file changes).
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using System.Xml.Linq;

namespace ImageVault.Client.Configuration
{
	public class ClientConfigurationSection : ConfigurationSection
	{
		private static ClientConfigurationSection _instance;
		private static string _stamp;

		/// <summary>Read again when the site config or the file changes, as the web app restarts on such a change.</summary>
		public static ClientConfigurationSection Instance
		{
			get
			{
				var site = HostingEnvironment.IsHosted ? MapPath("~/Web.config") : null;
				var path = MapPath("~/imagevault.client.config");
				var stamp = string.Join("|", new[] { site, path }.Select(f => File.Exists(f ?? "") ? File.GetLastWriteTimeUtc(f).Ticks : 0));
				if (_instance == null || stamp != _stamp)
				{
					var element = site == null ? null : XDocument.Load(site).Root.Element("imagevault.client");
					if (element == null && File.Exists(path))
					{
						element = XDocument.Load(path).Root;
					}
					_instance = new ClientConfigurationSection();
					if (element != null)
					{
						using (var reader = element.CreateReader())
						{
							reader.MoveToContent();
							_instance.DeserializeElement(reader, false);
						}
					}
					_stamp = stamp;
				}
				return _instance;
			}
		}

		public static string MapPath(string path)
		{
			return HostingEnvironment.IsHosted ? HostingEnvironment.MapPath(path) : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.TrimStart('~', '/'));
		}

		[ConfigurationProperty("authentication")]
		public AuthenticationElement Authentication => (AuthenticationElement)this["authentication"];

		[ConfigurationProperty("imageVaultCore")]
		public CoreElement ImageVaultCore => (CoreElement)this["imageVaultCore"];

		[ConfigurationProperty("defaultMediaUrlBase")]
		public string DefaultMediaUrlBase
		{
			get => (string)this["defaultMediaUrlBase"];
			set => this["defaultMediaUrlBase"] = value;
		}

		[ConfigurationProperty("enableClientCache", DefaultValue = true)]
		public bool EnableClientCache
		{
			get => (bool)this["enableClientCache"];
			set => this["enableClientCache"] = value;
		}

		[ConfigurationProperty("imageVaultUiUrl")]
		public string ImageVaultUiUrl
		{
			get => (string)this["imageVaultUiUrl"];
			set => this["imageVaultUiUrl"] = value;
		}

		public override bool IsReadOnly()
		{
			return false;
		}

		public void SaveToXmlFile(string path)
		{
			new XElement("imagevault.client", new XAttribute("defaultMediaUrlBase", DefaultMediaUrlBase ?? ""), new XAttribute("enableClientCache", EnableClientCache), new XAttribute("imageVaultUiUrl", ImageVaultUiUrl ?? ""),
				new XElement("authentication", new XElement("sdkIdentity", new XAttribute("key", Authentication.SdkIdentity.Key ?? ""), new XAttribute("secret", Authentication.SdkIdentity.Secret ?? ""))),
				new XElement("imageVaultCore", new XAttribute("address", ImageVaultCore.Address ?? ""))).Save(path);
		}
	}

	public class AuthenticationElement : ConfigurationElement
	{
		[ConfigurationProperty("sdkIdentity")]
		public IdentityElement SdkIdentity => (IdentityElement)this["sdkIdentity"];

		public override bool IsReadOnly()
		{
			return false;
		}
	}

	public class IdentityElement : ConfigurationElement
	{
		[ConfigurationProperty("key")]
		public string Key
		{
			get => (string)this["key"];
			set => this["key"] = value;
		}

		[ConfigurationProperty("secret")]
		public string Secret
		{
			get => (string)this["secret"];
			set => this["secret"] = value;
		}

		public override bool IsReadOnly()
		{
			return false;
		}
	}

	public class CoreElement : ConfigurationElement
	{
		[ConfigurationProperty("address")]
		public string Address
		{
			get => (string)this["address"];
			set => this["address"] = value;
		}

		public string CurrentAddress => Address;

		public override bool IsReadOnly()
		{
			return false;
		}
	}
}
