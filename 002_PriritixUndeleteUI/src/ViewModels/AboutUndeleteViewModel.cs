/*
 * Supplies the About screen's edition name, version and UI build, exported through MEF as
 * IAboutUndelete. The edition comes from product data taken from the container; the version is
 * always "10"; the UI build is the executing assembly's version.
 */
using Priritix.Undelete.UI.Contracts;
using Priritix.Undelete.UI.Framework;
using Priritix.Undelete.UI.Properties;
using Priritix.Logging;
using System.ComponentModel.Composition;
using System.Reflection;

namespace Priritix.Undelete.UI.ViewModels
{
    [Export(typeof(IAboutUndelete))]
    public class AboutUndeleteViewModel : DkScreen, IAboutUndelete
    {
        private readonly ProductData _productData;

        public AboutUndeleteViewModel()
        {
            // The cast requires the container's IProductData to be a ProductData; any other
            // implementation throws InvalidCastException.
            _productData = (ProductData) Container.Get<IProductData>();
            LogHelper.Log(LogLevel.Debug, "ProductData.Version Original Value: " + _productData.Version + " will be overridded to 10 when returned.");
        }

        public string ApplicationEditionName
        {
            get { return _productData.UndeleteEditionText; }
        }

        public string Version
        {
            get { return "10"; }
        }

        public string UIVersion
        {
            get { return string.Format(Strings.HelpAbout_UI_Build, Assembly.GetExecutingAssembly().GetName().Version); }
        }

    }
}
