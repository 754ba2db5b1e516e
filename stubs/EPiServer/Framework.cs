// Plain stand-in of the EPiServer CMS 11 host: the service container, the initialization engine that starts the
// add-on's modules, the framework configuration, localization, languages, profile, access and TinyMCE settings.
// Just enough for the add-on's code to run; not EPiServer.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Compilation;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Xml.Linq;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;

namespace EPiServer.ServiceLocation
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class ServiceConfigurationAttribute : Attribute
	{
		public ServiceConfigurationAttribute(Type serviceType)
		{
			ServiceType = serviceType;
		}

		public Type ServiceType { get; }
	}

	/// <summary>The container: one instance per implementation; a Configure action runs when its service is first resolved.</summary>
	public class ServiceLocator
	{
		private readonly List<KeyValuePair<Type, Type>> _registrations = new List<KeyValuePair<Type, Type>>();
		private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();
		private readonly Dictionary<Type, List<Action<object>>> _configure = new Dictionary<Type, List<Action<object>>>();

		public static ServiceLocator Current { get; } = new ServiceLocator();

		public void Register(Type serviceType, Type implementationType)
		{
			lock (_registrations)
			{
				_registrations.Add(new KeyValuePair<Type, Type>(serviceType, implementationType));
			}
		}

		public void Configure<T>(Action<T> action)
		{
			lock (_registrations)
			{
				if (!_configure.TryGetValue(typeof(T), out var actions))
				{
					_configure[typeof(T)] = actions = new List<Action<object>>();
				}
				actions.Add(o => action((T)o));
			}
		}

		public T GetInstance<T>()
		{
			var all = GetAllInstances<T>().ToList();
			if (all.Count == 0)
			{
				// This stub throws InvalidOperationException for an unregistered service, while
				// EPiServer's service locator throws its own activation exception.
				throw new InvalidOperationException("No service registered for " + typeof(T).FullName);
			}
			return all.Last();
		}

		public IEnumerable<T> GetAllInstances<T>()
		{
			lock (_registrations)
			{
				var instances = _registrations.Where(r => r.Key == typeof(T)).Select(r => Instance(r.Value)).Cast<T>().ToList();
				if (_configure.TryGetValue(typeof(T), out var actions))
				{
					_configure.Remove(typeof(T));
					instances.ForEach(i => actions.ForEach(a => a(i)));
				}
				return instances;
			}
		}

		private object Instance(Type type)
		{
			if (!_instances.TryGetValue(type, out var instance))
			{
				// Every implementation is kept as one shared instance here, whatever its
				// registration. In EPiServer, [ServiceConfiguration] defaults to a transient
				// lifecycle, which gives a new instance on each resolve.
				_instances[type] = instance = Activator.CreateInstance(type, true);
			}
			return instance;
		}
	}

	public interface IConfigurableModule : IInitializableModule
	{
		void ConfigureContainer(ServiceConfigurationContext context);
	}

	public class ServiceConfigurationContext
	{
		public ServiceLocator Services => ServiceLocator.Current;
	}
}

namespace EPiServer.Framework
{
	[AttributeUsage(AttributeTargets.Class)]
	public class InitializableModuleAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class ModuleDependencyAttribute : InitializableModuleAttribute
	{
		public ModuleDependencyAttribute(Type dependency)
		{
			Dependency = dependency;
		}

		public Type Dependency { get; }
	}
}

namespace EPiServer.Framework.Initialization
{
	public interface IInitializableModule
	{
		void Initialize(InitializationEngine context);
		void Uninitialize(InitializationEngine context);
	}

	/// <summary>The host's start: registers the services, runs every module's ConfigureContainer, then Initialize, dependencies first.</summary>
	public class InitializationEngine
	{
		public static IList<Type> Types { get; private set; } = new List<Type>();

		public IList<IInitializableModule> Modules { get; } = new List<IInitializableModule>();

		public void Initialize()
		{
			if (HostingEnvironment.IsHosted)
			{
				BuildManager.GetReferencedAssemblies();
			}
			var host = typeof(InitializationEngine).Assembly;
			Types = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && (a == host || a.GetReferencedAssemblies().Any(r => r.Name == host.GetName().Name))).SelectMany(GetTypes).Where(t => t != null).ToList();
			foreach (var type in Types)
			{
				foreach (var configuration in type.GetCustomAttributes<ServiceConfigurationAttribute>(false))
				{
					ServiceLocator.Current.Register(configuration.ServiceType, type);
				}
			}
			var modules = Types.Where(t => t.IsClass && !t.IsAbstract && typeof(IInitializableModule).IsAssignableFrom(t) && t.IsDefined(typeof(InitializableModuleAttribute), false)).ToList();
			foreach (var module in modules)
			{
				Add(module, modules);
			}
			foreach (var module in Modules.OfType<IConfigurableModule>())
			{
				module.ConfigureContainer(new ServiceConfigurationContext());
			}
			// This engine never calls Uninitialize on any module. EPiServer calls it on each
			// initialized module when the application shuts down.
			foreach (var module in Modules)
			{
				module.Initialize(this);
			}
		}

		private void Add(Type module, IList<Type> modules)
		{
			if (Modules.Any(m => m.GetType() == module))
			{
				return;
			}
			foreach (var dependency in module.GetCustomAttributes<ModuleDependencyAttribute>(false).Select(d => d.Dependency).Where(modules.Contains))
			{
				Add(dependency, modules);
			}
			Modules.Add((IInitializableModule)Activator.CreateInstance(module));
		}

		private static IEnumerable<Type> GetTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types;
			}
		}
	}
}

namespace EPiServer.Data.Dynamic
{
	public static class TypeResolver
	{
		public static Type GetType(string name)
		{
			var types = InitializationEngine.Types;
			return types.FirstOrDefault(t => t.FullName == name) ?? types.FirstOrDefault(t => t.Name == name);
		}
	}
}

namespace EPiServer.Web
{
	/// <summary>A module to depend on: the host's web start, which routes the REST stores.</summary>
	[InitializableModule]
	public class InitializationModule : IInitializableModule
	{
		public void Initialize(InitializationEngine context)
		{
			Shell.Services.Rest.RestStoreRouteHandler.Register();
		}

		public void Uninitialize(InitializationEngine context)
		{
		}

		public static string MapPath(string path)
		{
			path = path.Replace("[appDataPath]", "~/App_Data").Replace('\\', '/');
			return HostingEnvironment.IsHosted ? HostingEnvironment.MapPath(path.StartsWith("~") ? path : "~/" + path) : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.TrimStart('~', '/'));
		}
	}

	public class SiteDefinition
	{
		public static SiteDefinition Current { get; } = new SiteDefinition();

		/// <summary>The appSetting "SiteUrl", else the root of the current request.</summary>
		public Uri SiteUrl
		{
			get
			{
				// The site URL is read from an appSetting or the current request here. EPiServer
				// takes it from the site definition that the CMS stores.
				var setting = ConfigurationManager.AppSettings["SiteUrl"];
				if (!string.IsNullOrEmpty(setting))
				{
					return new Uri(setting);
				}
				var request = HttpContext.Current?.Request;
				return request == null ? new Uri("http://localhost/") : new Uri(request.Url, request.ApplicationPath.TrimEnd('/') + "/");
			}
		}
	}
}

namespace EPiServer.Web.Hosting
{
	/// <summary>Serves the files of physicalPath ('\' taken as a separator, [appDataPath] expanded) under virtualPath.</summary>
	public class VirtualPathNonUnifiedProvider : VirtualPathProvider
	{
		private readonly string _virtualPath;
		private readonly string _physicalPath;

		public VirtualPathNonUnifiedProvider(string name, NameValueCollection configAttributes)
		{
			Name = name;
			_virtualPath = configAttributes["virtualPath"];
			_physicalPath = InitializationModule.MapPath(configAttributes["physicalPath"]);
		}

		public string Name { get; }

		public string PhysicalPath(string virtualPath)
		{
			var relative = VirtualPathUtility.ToAppRelative(virtualPath);
			if (!relative.StartsWith(_virtualPath, StringComparison.OrdinalIgnoreCase))
			{
				return null;
			}
			return Path.Combine(_physicalPath, relative.Substring(_virtualPath.Length));
		}

		public override bool FileExists(string virtualPath)
		{
			return File.Exists(PhysicalPath(virtualPath) ?? "") || Previous.FileExists(virtualPath);
		}

		public override VirtualFile GetFile(string virtualPath)
		{
			var path = PhysicalPath(virtualPath);
			return File.Exists(path ?? "") ? new PhysicalFile(virtualPath, path) : Previous.GetFile(virtualPath);
		}

		public override System.Web.Caching.CacheDependency GetCacheDependency(string virtualPath, System.Collections.IEnumerable virtualPathDependencies, DateTime utcStart)
		{
			return PhysicalPath(virtualPath) == null ? Previous.GetCacheDependency(virtualPath, virtualPathDependencies, utcStart) : null;
		}

		private class PhysicalFile : VirtualFile
		{
			private readonly string _path;

			public PhysicalFile(string virtualPath, string path) : base(virtualPath)
			{
				_path = path;
			}

			public override Stream Open()
			{
				return File.OpenRead(_path);
			}
		}
	}
}

namespace EPiServer.Framework.Configuration
{
	public class EPiServerFrameworkSection : ConfigurationSection
	{
		public static EPiServerFrameworkSection Instance => WebConfigurationManager.GetSection("episerver.framework") as EPiServerFrameworkSection ?? new EPiServerFrameworkSection();

		[ConfigurationProperty("virtualPathProviders")]
		public ProviderSettingsCollection VirtualPathProviders => (ProviderSettingsCollection)this["virtualPathProviders"];
	}
}

namespace EPiServer.Framework.Localization
{
	/// <summary>Texts from the XML language files in each module's lang folder; keys are paths; UI culture, then English.</summary>
	public class LocalizationService
	{
		private List<XElement> _languages;

		public static LocalizationService Current { get; } = new LocalizationService();

		public string GetString(string key)
		{
			if (_languages == null)
			{
				var root = Web.InitializationModule.MapPath("~/modules/_protected");
				_languages = (Directory.Exists(root) ? Directory.GetDirectories(root) : new string[0]).Select(d => Path.Combine(d, "lang")).Where(Directory.Exists)
					.SelectMany(d => Directory.GetFiles(d, "*.xml")).SelectMany(f => XDocument.Load(f).Root.Elements("language")).ToList();
			}
			var culture = CultureInfo.CurrentUICulture;
			foreach (var id in new[] { culture.Name, culture.TwoLetterISOLanguageName, "en" })
			{
				foreach (var language in _languages.Where(l => string.Equals((string)l.Attribute("id"), id, StringComparison.OrdinalIgnoreCase)))
				{
					var element = key.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
						.Aggregate(language, (e, name) => e?.Elements().FirstOrDefault(c => string.Equals(c.Name.LocalName, name, StringComparison.OrdinalIgnoreCase)));
					if (element != null)
					{
						return element.Value;
					}
				}
			}
			return $"[Missing text '{key}' for '{culture.Name}']";
		}
	}
}

namespace EPiServer.Globalization
{
	public static class ContentLanguage
	{
		public static CultureInfo PreferredCulture => CultureInfo.CurrentCulture;
	}

	/// <summary>Sets the thread's culture; null keeps the site's default that the request started with.</summary>
	public class SystemLanguage
	{
		public static SystemLanguage Instance { get; } = new SystemLanguage();

		public void SetCulture(string name)
		{
			if (!string.IsNullOrEmpty(name))
			{
				Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(name);
			}
		}
	}

	public class UserInterfaceLanguage
	{
		public static UserInterfaceLanguage Instance { get; } = new UserInterfaceLanguage();

		public void SetCulture(string name)
		{
			if (!string.IsNullOrEmpty(name))
			{
				Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(name);
			}
		}
	}
}

namespace EPiServer.Personalization
{
	public class EPiServerProfile
	{
		public static bool Enabled => Security.PrincipalInfo.CurrentPrincipal.Identity?.IsAuthenticated == true;

		/// <summary>
		/// Each call returns a new profile, so a Language set on it is lost. EPiServer's profile is
		/// kept for each user.
		/// </summary>
		public static EPiServerProfile Current => new EPiServerProfile();

		public string Language { get; set; }
	}
}

namespace EPiServer.Security
{
	/// <summary>Access from the request user's roles.</summary>
	public static class PrincipalInfo
	{
		public static IPrincipal CurrentPrincipal => HttpContext.Current?.User ?? Thread.CurrentPrincipal;

		public static bool HasEditAccess => InAnyRole("WebEditors", "WebAdmins", "Administrators");

		public static bool HasAdminAccess => InAnyRole("WebAdmins", "Administrators");

		private static bool InAnyRole(params string[] roles)
		{
			var principal = CurrentPrincipal;
			return principal != null && roles.Any(principal.IsInRole);
		}
	}
}

namespace EPiServer.Cms.TinyMce.Core
{
	/// <summary>A module to depend on.</summary>
	public class TinyMceInitialization
	{
	}

	[ServiceConfiguration(typeof(TinyMceConfiguration))]
	public class TinyMceConfiguration
	{
		private readonly TinyMceSettings _default = new TinyMceSettings();

		public TinyMceSettings Default()
		{
			return _default;
		}
	}

	/// <summary>The editor settings as TinyMCE reads them.</summary>
	public class TinyMceSettings
	{
		public Dictionary<string, object> Settings { get; } = new Dictionary<string, object>
		{
			{ "plugins", new List<string>() },
			{ "external_plugins", new Dictionary<string, string>() }
		};

		public TinyMceSettings AddExternalPlugin(string name, string url)
		{
			((Dictionary<string, string>)Settings["external_plugins"])[name] = url;
			return this;
		}

		public TinyMceSettings AddPlugin(string plugins)
		{
			((List<string>)Settings["plugins"]).AddRange(plugins.Split(' '));
			return this;
		}

		public TinyMceSettings AddSetting(string key, object value)
		{
			Settings[key] = value;
			return this;
		}

		public TinyMceSettings Width(int width)
		{
			return AddSetting("width", width);
		}

		public TinyMceSettings Toolbar(params string[] toolbars)
		{
			return AddSetting("toolbar", toolbars);
		}
	}
}
