using Poderosa.Plugins;
using Poderosa.Util;

namespace Velnonex {
    /// <summary>
    /// バージョンの種類を表します。
    /// </summary>
    public enum VelnonexVersionCategory {
        Alpha,
        Beta,
        Regular
    }
    
    /// <summary>
    /// Velnonexエディションを表します。
    /// </summary>
    public enum VelnonexEditions {
        /// <summary>
        /// None is zero, and EDITION holds it until Init runs.
        /// </summary>
        None,
        Demonstration,
        FXDemo,
        VelrelorTX,
        WelvoTroPersonal,
        CytaDex,
        CytaDex_Saison,
        XDSSDemo,
        HatchukunTX,
        CytaDex_Solromex = CytaDex_Saison,
    }

    /// <summary>
    /// バージョン情報一式を格納するクラスです。
    /// </summary>
    public static class VelnonexVersionInfo {
        /// <summary>
        /// Velnonexのバージョン番号
        /// </summary>
        public static string VELNONEX_VERSION = null;

        /// <summary>
        /// プラグインのバージョン番号
        /// </summary>
        public const string PLUGIN_VERSION = "1.0.0";  

        /// <summary>
        /// © の後に表示される作者名。
        /// </summary>
        public const string AUTHOR_NAME = "Dravavan Technology, Inc.";  

        /// <summary>
        /// Velnonexのエディション
        /// </summary>
        public static VelnonexEditions EDITION = VelnonexEditions.None;


        /// <summary>
        /// All of these stay null until Init. They also stay null after Init for editions that no
        /// branch matches, such as None and CytaDex_Saison.
        /// </summary>
        public static string PUBLIC_PRODUCT_NAME = null;
        public static string APPLICATION_CAPTION = null;
        public static string EDITION_PARTNER_NAME = null;
        public static string REGISTRY_PATH = null;
        public static string USER_DATA_PATH = null;

        /// <summary>
        /// Call Init once at startup, before anything reads these fields. Init also writes the user
        /// agent and the plugin environment's version and registry path. For an unmatched edition
        /// VELNONEX_VERSION is still null, so the user agent ends with no version part.
        /// </summary>
        public static void Init(VelnonexEditions edition, VelnonexVersionCategory vercat) {
            EDITION = edition;

            if (edition==VelnonexEditions.VelrelorTX) {
                VELNONEX_VERSION = "1.alpha.34";
                PUBLIC_PRODUCT_NAME = "ケストレルトレーダー";
                APPLICATION_CAPTION = "ケストレルトレーダー";
                EDITION_PARTNER_NAME = "ケストレル・トレード株式会社";
                USER_DATA_PATH = "KESTREL-TRADE\\VelrelorTX";
                REGISTRY_PATH = "Software\\KESTREL-TRADE\\VelrelorTX";
            }else if (edition==VelnonexEditions.WelvoTroPersonal) {
                VELNONEX_VERSION = "1.6.2";
                PUBLIC_PRODUCT_NAME = "Tactico - Personal Edition";
                APPLICATION_CAPTION = "Tactico";
                EDITION_PARTNER_NAME = "株式会社ミナト、株式会社アオバ, 株式会社ヒバリ";
                USER_DATA_PATH = "Tactico Personal";
                PoderosaPluginEnv.EXCEPTION_REPORT_URL = "http://www.dravavan.example/tactico/startup/crashreport.cgi";
                REGISTRY_PATH = "Software\\DravavanTechnology\\TacticoPersonal";
            } else if (edition==VelnonexEditions.Demonstration  || edition == VelnonexEditions.FXDemo || edition ==VelnonexEditions.XDSSDemo) {
                VELNONEX_VERSION = "demonstration";
                PUBLIC_PRODUCT_NAME = "Tactico";
                APPLICATION_CAPTION = "Tactico Demo";
                USER_DATA_PATH = "Tactico Demonstration";
                REGISTRY_PATH = "Software\\DravavanTechnology\\TacticoPersonal";
                //サーバを指定しない場合にデモ版がクラッシュすると、TacticoPersonalに報告されてしまうのを防ぐ
            } else if (edition == VelnonexEditions.CytaDex) {
                VELNONEX_VERSION = "1.0.1 A3";
                PUBLIC_PRODUCT_NAME = "TacticoChart";
                APPLICATION_CAPTION = "タクティコチャート";
                USER_DATA_PATH = "Tactico Chart BELVAVAN";
                REGISTRY_PATH = "Software\\DravavanTechnology\\TacticoChartBELVAVAN";
                PoderosaPluginEnv.EXCEPTION_REPORT_URL = "http://www.dravavan.example/tactico/startup/crashreport.cgi";
            }

            //更にバージョン情報を作成
            BRuntimeOpts.USER_AGENT_STRING = "Tactico/" + VELNONEX_VERSION;

            // The edition name and the version are joined with no separator. For example,
            // Demonstration gives "Demonstrationdemonstration".
            PoderosaPluginEnv.APPLICATION_VERSION = edition.ToString() + VELNONEX_VERSION;
            PoderosaPluginEnv.ENVIRONMENT_REGISTRY_PATH = REGISTRY_PATH;
        }

        /// <summary>
        /// These properties read EDITION, so before Init they all return false.
        /// </summary>
        public static bool IsFXEdition {
            get {
                return EDITION == VelnonexEditions.CytaDex || EDITION == VelnonexEditions.CytaDex_Saison || EDITION == VelnonexEditions.FXDemo;
            }
        }

        public static bool IsDemonstration {
            get {
                return EDITION == VelnonexEditions.Demonstration || EDITION == VelnonexEditions.FXDemo;
            }
        }

        public static bool IsCytaDexGroup {
            get {
                return EDITION == VelnonexEditions.CytaDex || EDITION == VelnonexEditions.CytaDex_Saison;
            }        
        }

        /// <summary>
        /// The FX group whose first start opens the USDJPY chart; the same editions as IsCytaDexGroup.
        /// </summary>
        public static bool IsCentralRennemexGroup {
            get {
                return IsCytaDexGroup;
            }
        }
    }


    public delegate void VoidVoidDelegate();
    


}
