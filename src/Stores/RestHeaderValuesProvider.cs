/*
 * Value provider that fills action parameters of type IvItemRange, or derived from it, by reading
 * the request's Range header, and returns null for every other parameter or when no header is
 * sent.
 */
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using System.Web.Mvc;

namespace ImageVault.EPiServer.UI.Stores
{
    [ServiceConfiguration(typeof(IRestControllerValueProvider))]
    public class RestHeaderValuesProvider : IRestControllerValueProvider
    {
        public object GetParameterValue(ControllerContext controllerContext,
            ParameterDescriptor parameterDescriptor)
        {
            if (!typeof(IvItemRange).IsAssignableFrom(parameterDescriptor.ParameterType))
            {
                return null;
            }

            return IvItemRange.ReadHeaderFrom(controllerContext.RequestContext.HttpContext.Request);
        }
    }
}
