/*
 * Supplies the EPiServer-specific parts of ScriptHelperBase: the client-resource path of this
 * assembly's Common folder, and translation through the current LocalizationService.
 */
using EPiServer.Framework.Localization;
using ImageVault.EPiServer.Common.Helpers;
using ImageVault.Common.Lib.Web;

namespace ImageVault.EPiServer.UI.Common
{
    public class ScriptHelper : ScriptHelperBase
    {
        private string _epiServerCommonPath;

        public override string EPiServerCommonPath
        {
            get
            {
                // The path is resolved lazily and cached; a null or empty result is resolved again
                // on the next read.
                if (string.IsNullOrEmpty(_epiServerCommonPath))
                {
                    _epiServerCommonPath = global::EPiServer.Shell.Paths.ToClientResource(GetType().Assembly, "ClientResources/Common");
                }

                return _epiServerCommonPath;
            }
        }

        /// <summary>
        /// The parameterless form wires in the shared settings instance and the HTTP context
        /// factory instance.
        /// </summary>
        public ScriptHelper() : this(EPiServerSettingsWrapper.Instance, HttpContextBaseFactory.Instance) { }

        public ScriptHelper(IEPiServerSettings ePiServerSettings, IHttpContextBaseFactory httpContextBaseFactory) : base(ePiServerSettings, httpContextBaseFactory)
        {
        }

        protected override string Translate(string key)
        {
            return LocalizationService.Current.GetString(key);
        }
    }
}
