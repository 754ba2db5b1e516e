using System;
using System.Web.Mvc;

namespace ImageVault.EPiServer.UI.Stores
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public class ConvertExceptionToJsonAttribute : FilterAttribute, IExceptionFilter
    {
        /// <summary>
        /// Turns any exception from a marked controller or action into a JSON body with status 500
        /// instead of the standard error page.
        /// </summary>
        public void OnException(ExceptionContext filterContext)
        {
            if (filterContext == null)
            {
                throw new ArgumentNullException("filterContext");
            }
            // With no exception attached the context is left untouched and normal error handling
            // continues.
            if (filterContext.Exception != null)
            {
                // mark action as handled
                filterContext.ExceptionHandled = true;

                // wipe current response
                filterContext.HttpContext.Response.Clear();

                // prevent IIS from replacing our error with its own message
                filterContext.HttpContext.Response.TrySkipIisCustomErrors = true;

                // set response status code
                filterContext.HttpContext.Response.StatusCode = 500;

                // write message to response as expected by EPi server sdk
                filterContext.Result = new JsonResult
                {
                    Data = new
                    {
                        isException = true,
                        type = filterContext.Exception.GetType().FullName,
                        message = filterContext.Exception.Message
                    },
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
        }
    }
}
