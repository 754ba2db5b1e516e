namespace ImageVault.EPiServer.UI {
    
    
    /// <summary>
    /// OnlineCenterMenu
    /// </summary>
    public partial class OnlineCenterMenu {
        
        protected System.Web.UI.HtmlControls.HtmlContainerControl IvFrame;
    }
}
