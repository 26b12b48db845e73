namespace Faturacao.Properties
{
    using System.Runtime.CompilerServices;
    using System.Configuration;
    using System.CodeDom.Compiler;

    [CompilerGenerated()]
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(Synchronized(new Settings())));
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        // Invoicing services' access check (SIGE and ERP): runs and tests point these at the stand-in.
        [ApplicationScopedSetting()]
        [DefaultSettingValue("https://acessos.example/portugal")]
        public string UrlAcessoSIGE
        {
            get
            {
                return ((string)(this["UrlAcessoSIGE"]));
            }
        }

        [ApplicationScopedSetting()]
        [DefaultSettingValue("https://faturacao.milalia.com/portugal")]
        public string UrlAcessoPrimavera
        {
            get
            {
                return ((string)(this["UrlAcessoPrimavera"]));
            }
        }
    }
}
