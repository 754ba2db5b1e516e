// Replacement for ImageVault's client SDK (ImageVault.Common.Lib): logging, conversion, reflection and HttpContext helpers,
// with only the members the add-on calls. Logging hands on to System.Diagnostics.Trace.
using System;
using System.Diagnostics;
using System.Web;

namespace ImageVault.Common.Lib.Logging
{
	public interface ILog
	{
		bool IsDebugEnabled { get; }
		void Debug(string message);
		void Error(string message, Exception exception);
	}

	public static class LogManager
	{
		public static ILog GetLogger(Type type)
		{
			return new TraceLog(type.FullName);
		}

		private class TraceLog : ILog
		{
			private readonly string _name;

			public TraceLog(string name)
			{
				_name = name;
			}

			public bool IsDebugEnabled => Trace.Listeners.Count > 0;

			public void Debug(string message)
			{
				Trace.WriteLine(message, _name);
			}

			public void Error(string message, Exception exception)
			{
				Trace.TraceError("{0}: {1} {2}", _name, message, exception);
			}
		}
	}
}

namespace ImageVault.Common.Lib
{
	public static class StringConverterUtil
	{
		public static bool ConvertToBool(string value, bool defaultValue)
		{
			return bool.TryParse(value, out var result) ? result : defaultValue;
		}
	}
}

namespace ImageVault.Common.Lib.Reflection
{
	public static class ReflectionUtil
	{
		public static object GetProperty(Type type, string name, object obj)
		{
			return type.GetProperty(name)?.GetValue(obj);
		}

		public static void SetProperty(Type type, string name, object obj, object value)
		{
			type.GetProperty(name)?.SetValue(obj, value);
		}
	}
}

namespace ImageVault.Common.Lib.Web
{
	public interface IHttpContextBaseFactory
	{
		HttpContextBase Create();
	}

	public class HttpContextBaseFactory : IHttpContextBaseFactory
	{
		public static readonly HttpContextBaseFactory Instance = new HttpContextBaseFactory();

		public HttpContextBase Create()
		{
			return HttpContext.Current == null ? null : new HttpContextWrapper(HttpContext.Current);
		}
	}
}
