/*
 * Supplies the application icon and the image strips used across the UI, including the cross and
 * drop-down images that SuperToolTipControl asks for. Constructing an instance registers it as
 * SuperToolTipControl's static image provider. Each IconList property loads its strip from the
 * assembly resource on its first read and returns the same object afterwards; these lazy loads
 * take no lock. AppIcon16 comes instead from the first extension registered at an edition info
 * extension point.
 */
using System.Windows.Forms;

using Poderosa.Commands;
using Poderosa.Util;
using Poderosa.View;
using Poderosa.Forms;
using Poderosa.Terminal;
using Poderosa.Sessions;
using Poderosa.Forms.UiUtil;

using Velnonex.Common;
using Velnonex.Environment;
using Poderosa.Plugins;
using Poderosa;
using Velnonex.Forms;

namespace Velnonex {
    /// <summary>
    /// Each icon list is loaded from the Velnonex.Images resource on first access and reused after
    /// that.
    /// </summary>
    public class VelnonexIcons : SuperToolTipControl.IImageProvider {
        private const string RESOURCE_NAME = "Velnonex.Images";
        private System.Drawing.Icon _appIcon;
        private IconList _largeSessions;
        private IconList _smallSessions;
        private IconList _controlBoxes;
        private IconList _controlBoxes16;
        private IconList _smallCommandButtons;
        private IconList _optionDialogButtons;

        public VelnonexIcons() {
            // Assigning a static field makes this object global: creating a second VelnonexIcons
            // replaces the first as the provider.
            SuperToolTipControl._imageProvider = this;
        }

        /// <summary>
        /// 本体アプリケーションの16x16アイコン。
        /// 本体の拡張ポイントから取ってくる。無い場合はnullを返す。
        /// </summary>
        public System.Drawing.Icon AppIcon16 {
            get {
                if (_appIcon == null) {
                    // Asks the plugin manager for the edition info extension point; the icon of
                    // the first registered extension is cached.
                    IExtensionPoint ep = VelnonexPlugin.Instance.PoderosaWorld.PluginManager.FindExtensionPoint("jp.co.dravavan.tactico.editionSpecificInfo");
                    IVelnonexEditionSpecificInfo[] bil = (IVelnonexEditionSpecificInfo[])(object)ep.GetExtensions();
                    // When nothing is registered, null is returned and nothing is cached, so each
                    // later read repeats the lookup.
                    if (bil.Length == 0) {
                        //上位側に存在しなければnullを返す。
                        return null;
                    }
                    _appIcon = bil[0].AppIcon;

                }
                return _appIcon;
            }
        }

        public IconList LargeSessions {
            get {
                if (_largeSessions == null) {
                    string resname;
                    // CytaDex, CytaDex_Solromex and FXDemo share cytadex_sessions, and any edition
                    // not listed falls back to tps_large_sessions.
                    switch (VelnonexVersionInfo.EDITION) {
                        case VelnonexEditions.CytaDex:
                        case VelnonexEditions.CytaDex_Solromex:
                            resname = "cytadex_sessions";
                            break;
                        case VelnonexEditions.FXDemo:
                            resname = "cytadex_sessions";
                            break;
                        case VelnonexEditions.HatchukunTX:
                            resname = "large_sessions";
                            break;
                        default:
                            resname = "tps_large_sessions";
                            break;
                    }
                    // Large session icons are 24x24; the other strips use the 16, 20 or 32 pixel
                    // sizes given in their constructors.
                    _largeSessions = new IconList(RESOURCE_NAME, resname, 24, 24);
                }
                return _largeSessions;
            }
        }

        public IconList SmallSessions {
            get {
                if (_smallSessions == null) {
                    _smallSessions = new IconList(RESOURCE_NAME, "small_sessions", 16, 16);
                }
                return _smallSessions;
            }
        }

        public IconList ControlBoxes {
            get {
                if (_controlBoxes == null) {
                    _controlBoxes = new IconList(RESOURCE_NAME, "control_boxes20", 20, 20);
                }
                return _controlBoxes;
            }
        }

        public IconList ControlBoxes16 {
            get
            {
                if (_controlBoxes16 == null)
                {
                    _controlBoxes16 = new IconList(RESOURCE_NAME, "control_boxes16", 16, 16);
                }
                return _controlBoxes16;
            }
        }

        public IconList SmallCommandButtons {
            get {
                if (_smallCommandButtons == null) {
                    _smallCommandButtons = new IconList(RESOURCE_NAME, "small_command_buttons", 16, 16);
                }
                return _smallCommandButtons;
            }
        }

        public IconList OptionDialogButtons {
            get {
                if (_optionDialogButtons == null) {
                    _optionDialogButtons = new IconList(RESOURCE_NAME, "option_dialog", 32, 32);
                }
                return _optionDialogButtons;
            }
        }

        System.Drawing.Image SuperToolTipControl.IImageProvider.GetCrossImage(bool hovering) {
            // The cross and drop-down images share the 20-pixel control box strip: the first
            // GetBitmap argument is 0 while hovering and 1 otherwise, and the second is 0 for the
            // cross and 1 for the drop-down.
            return ControlBoxes.GetBitmap(hovering ? 0 : 1, 0);
        }

        System.Drawing.Image SuperToolTipControl.IImageProvider.GetDropDownImage(bool hovering) {
            return ControlBoxes.GetBitmap(hovering ? 0 : 1, 1);
        }
    }
}
