/*
 * Reads an HTML document embedded in the assembly and exposes it as an HtmlWebViewSource for a web
 * view to bind to. The text is read once, in the constructor.
 */
using Prism.Navigation;
using Prism.Mvvm;
using System;
using System.Text;
using Xamarin.Forms;
using System.Reflection;
using System.IO;

namespace DrameNex.ViewModels
{
    class PrivacyPolicyPageViewModel : BindableBase
    {
        private HtmlWebViewSource _privacyPolicyHTML;
        public HtmlWebViewSource PrivacyPolicyHTML
        {
            get { return _privacyPolicyHTML; }
            set { SetProperty(ref _privacyPolicyHTML, value); }
        }

        public PrivacyPolicyPageViewModel()
        {
            string html;
            var assembly = GetType().GetTypeInfo().Assembly;
            // The resource name must match the embedded file's namespace path exactly; a mismatch
            // gives null and the constructor throws.
            var stream = assembly.GetManifestResourceStream("DrameNex.Utilities.Resources.DrameNex_termos.htm");
            if (stream == null)
            {
                throw new InvalidOperationException("Cannot create stream from DrameNex_termos.html source.");
            }
            // The file is decoded as ISO-8859-1, so it must be saved in that encoding for accented
            // characters to display correctly.
            using (var reader = new StreamReader(stream, System.Text.Encoding.GetEncoding("iso-8859-1")))
                html = reader.ReadToEnd();

            PrivacyPolicyHTML = new HtmlWebViewSource();
            PrivacyPolicyHTML.Html = html;
        }
    }
}
