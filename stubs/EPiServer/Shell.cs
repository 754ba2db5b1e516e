// Plain stand-in of the EPiServer CMS 11 host: the shell's module paths, plug-in and component attributes, menus,
// editor metadata with its editor descriptors, WebForms base page, and the REST stores that it routes at
// ~/modules/_protected/{module}/stores/{store}/{id}, answering with JSON written by Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using EPiServer.Core;
using EPiServer.Framework.Initialization;
using EPiServer.Framework.Localization;
using EPiServer.ServiceLocation;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using Newtonsoft.Json;

namespace EPiServer.Shell
{
	public static class Paths
	{
		/// <summary>A URL in the module folder of the assembly.</summary>
		public static string ToResource(Assembly moduleAssembly, string path)
		{
			// The folder is built from the assembly name under a fixed root here. EPiServer looks
			// up the path of the module that the assembly is registered in.
			return "/modules/_protected/" + moduleAssembly.GetName().Name + "/" + path;
		}

		public static string ToClientResource(Assembly moduleAssembly, string path)
		{
			return ToResource(moduleAssembly, path);
		}
	}
}

namespace EPiServer.Shell.ViewComposition
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ComponentAttribute : Attribute
	{
		public string PlugInAreas { get; set; }
		public string Categories { get; set; }
		public string WidgetType { get; set; }
		public string LanguagePath { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
	}
}

namespace EPiServer.Shell.Navigation
{
	[AttributeUsage(AttributeTargets.Class)]
	public class MenuProviderAttribute : Attribute
	{
	}

	public interface IMenuProvider
	{
		IEnumerable<MenuItem> GetMenuItems();
	}

	public class MenuItem
	{
		public MenuItem(string text, string path, string url)
		{
			Text = text;
			Path = path;
			Url = url;
		}

		public string Text { get; }
		public string Path { get; }
		public string Url { get; }
		public Func<RequestContext, bool> IsAvailable { get; set; } = request => true;
	}

	public class UrlMenuItem : MenuItem
	{
		public UrlMenuItem(string text, string path, string url) : base(text, path, url)
		{
		}
	}
}

namespace EPiServer.Cms.Shell
{
	public static class PropertyResolver
	{
		public const char DefaultScopeNameSeparator = '.';
	}
}

namespace EPiServer.Cms.Shell.Extensions
{
	public static class MetadataExtensions
	{
		/// <summary>The topmost metadata whose model is content; treePath gets the property names from there down.</summary>
		public static ExtendedMetadata FindTopMostContentMetadata(this ExtendedMetadata metadata, IList<string> treePath)
		{
			ExtendedMetadata found = null;
			var path = new List<string>();
			for (var current = metadata; current != null; current = current.Parent)
			{
				if (current.Model is IContent)
				{
					found = current;
					treePath.Clear();
					path.ForEach(treePath.Add);
				}
				if (current.PropertyName != null)
				{
					path.Insert(0, current.PropertyName);
				}
			}
			return found;
		}

		public static Type GetOriginalType(this object model)
		{
			// The runtime type is returned as is. EPiServer strips its generated content proxy
			// type and returns the model class.
			return model.GetType();
		}
	}
}

namespace EPiServer.Shell.ObjectEditing
{
	public class ExtendedMetadata
	{
		public ExtendedMetadata(object model, ExtendedMetadata parent, string propertyName)
		{
			Model = model;
			Parent = parent;
			PropertyName = propertyName;
		}

		public object Model { get; }
		public ExtendedMetadata Parent { get; }
		public string PropertyName { get; }
		public List<ExtendedMetadata> Properties { get; } = new List<ExtendedMetadata>();
		public string ClientEditingClass { get; set; }
		public Dictionary<string, object> AdditionalValues { get; } = new Dictionary<string, object>();
		public Dictionary<string, object> EditorConfiguration { get; } = new Dictionary<string, object>();
		public Dictionary<string, object> OverlayConfiguration { get; } = new Dictionary<string, object>();
		public Dictionary<string, object> CustomEditorSettings { get; } = new Dictionary<string, object>();

		/// <summary>The host's metadata of a content and its properties, each modified by the editor descriptors of its value type.</summary>
		public static ExtendedMetadata Create(IContentData content, ExtendedMetadata parent = null, string propertyName = null)
		{
			var metadata = new ExtendedMetadata(content, parent, propertyName);
			foreach (var property in content.Property)
			{
				var child = property is IContentData ? Create((IContentData)property.Value, metadata, property.Name) : new ExtendedMetadata(property.Value, metadata, property.Name);
				foreach (var descriptor in ServiceLocator.Current.GetAllInstances<EditorDescriptor>())
				{
					if (descriptor.GetType().GetCustomAttributes<EditorDescriptorRegistrationAttribute>().Any(a => a.TargetType.IsAssignableFrom(property.PropertyValueType)))
					{
						// The property's own attributes are not passed here, only an empty list,
						// so descriptors see none of them. EPiServer hands ModifyMetadata the
						// attributes declared on the property.
						descriptor.ModifyMetadata(child, Enumerable.Empty<Attribute>());
					}
				}
				metadata.Properties.Add(child);
			}
			return metadata;
		}
	}
}

namespace EPiServer.Shell.ObjectEditing.EditorDescriptors
{
	/// <summary>Registers the descriptor in the container for the host's metadata.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class EditorDescriptorRegistrationAttribute : ServiceConfigurationAttribute
	{
		public EditorDescriptorRegistrationAttribute() : base(typeof(EditorDescriptor))
		{
		}

		public Type TargetType { get; set; }
		public string UIHint { get; set; }
	}

	public class EditorDescriptor
	{
		public string ClientEditingClass { get; set; }
		public Dictionary<string, object> OverlayConfiguration { get; } = new Dictionary<string, object>();

		public virtual void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
		{
			metadata.ClientEditingClass = ClientEditingClass;
			foreach (var setting in OverlayConfiguration)
			{
				metadata.OverlayConfiguration[setting.Key] = setting.Value;
			}
		}
	}
}

namespace EPiServer.PlugIn
{
	[Flags]
	public enum PlugInArea
	{
		None = 0,
		ReportMenu = 1,
		AdminMenu = 2,
		AdminConfigMenu = 4
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class GuiPlugInAttribute : Attribute
	{
		public PlugInArea Area { get; set; }
		public string DisplayName { get; set; }
		public string Description { get; set; }
		public string Category { get; set; }
		public string UrlFromModuleFolder { get; set; }
		public string LanguagePath { get; set; }
		public bool DefaultEnabled { get; set; }
	}
}

namespace EPiServer.Shell.WebForms
{
	public class WebFormsBase : System.Web.UI.Page
	{
		protected string Translate(string key)
		{
			return LocalizationService.Current.GetString(key);
		}
	}
}

namespace EPiServer.Shell.Services.Rest
{
	[AttributeUsage(AttributeTargets.Class)]
	public class RestStoreAttribute : Attribute
	{
		public RestStoreAttribute(string storeName)
		{
			StoreName = storeName;
		}

		public string StoreName { get; }
	}

	public interface IRestControllerValueProvider
	{
		object GetParameterValue(ControllerContext controllerContext, ParameterDescriptor parameterDescriptor);
	}

	public class RestControllerBase : Controller
	{
		protected override IActionInvoker CreateActionInvoker()
		{
			return new RestActionInvoker();
		}

		/// <summary>Asks the registered value providers first; writes JSON results with the registered converters.</summary>
		private class RestActionInvoker : ControllerActionInvoker
		{
			protected override object GetParameterValue(ControllerContext controllerContext, ParameterDescriptor parameterDescriptor)
			{
				foreach (var provider in ServiceLocator.Current.GetAllInstances<IRestControllerValueProvider>())
				{
					var value = provider.GetParameterValue(controllerContext, parameterDescriptor);
					if (value != null)
					{
						return value;
					}
				}
				return base.GetParameterValue(controllerContext, parameterDescriptor);
			}

			protected override void InvokeActionResult(ControllerContext controllerContext, ActionResult actionResult)
			{
				if (actionResult is JsonResult json)
				{
					var settings = new JsonSerializerSettings { Converters = ServiceLocator.Current.GetAllInstances<JsonConverter>().ToList() };
					controllerContext.HttpContext.Response.ContentType = "application/json";
					controllerContext.HttpContext.Response.Write(JsonConvert.SerializeObject(json.Data, settings));
					return;
				}
				base.InvokeActionResult(controllerContext, actionResult);
			}
		}
	}

	/// <summary>Routes GET ~/modules/_protected/{module}/stores/{store}/{id} to the [RestStore] controller of that name.</summary>
	public class RestStoreRouteHandler : IRouteHandler, IHttpHandler
	{
		private readonly RequestContext _requestContext;

		public RestStoreRouteHandler(RequestContext requestContext = null)
		{
			_requestContext = requestContext;
		}

		public bool IsReusable => false;

		public static void Register()
		{
			RouteTable.Routes.Add(new Route("modules/_protected/{module}/stores/{store}/{*id}", new RestStoreRouteHandler()));
		}

		public static void Execute(RequestContext requestContext)
		{
			var name = (string)requestContext.RouteData.Values["store"];
			var type = InitializationEngine.Types.FirstOrDefault(t => string.Equals(t.GetCustomAttribute<RestStoreAttribute>()?.StoreName, name, StringComparison.OrdinalIgnoreCase));
			if (type == null)
			{
				throw new HttpException(404, "No store " + name);
			}
			var values = requestContext.RouteData.Values;
			if (string.IsNullOrEmpty(values["id"] as string))
			{
				values.Remove("id");
			}
			values["controller"] = type.Name;
			values["action"] = requestContext.HttpContext.Request.HttpMethod == "GET" ? "Get" : requestContext.HttpContext.Request.HttpMethod;
			((IController)Activator.CreateInstance(type)).Execute(requestContext);
		}

		public IHttpHandler GetHttpHandler(RequestContext requestContext)
		{
			return new RestStoreRouteHandler(requestContext);
		}

		public void ProcessRequest(HttpContext context)
		{
			Execute(_requestContext);
		}
	}
}
