namespace Faturacao.Properties {    
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://izipay.example/api/")]
        public string IZIPayUrl {
            get {
                return ((string)(this["IZIPayUrl"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://faturacao.example/portugal")]
        public string PrimaveraAcessoUrl {
            get {
                return ((string)(this["PrimaveraAcessoUrl"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://acesso.example/portugal")]
        public string SIGEAcessoUrl {
            get {
                return ((string)(this["SIGEAcessoUrl"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://mbway.ifthenpay.com/ifthenpaymbw.asmx")]
        public string MBWayUrl {
            get {
                return ((string)(this["MBWayUrl"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://www.ifthensoftware.com/IfmbWS/IfmbWS.asmx/getPaymentsJson")]
        public string MultibancoPagamentosUrl {
            get {
                return ((string)(this["MultibancoPagamentosUrl"]));
            }
        }
    }
}
