/*
 * Defines the plugin's preference items under the "cyritia.welvotro" ID: which daily data provider
 * to use, an account and a password. The properties read and write those items directly, so they
 * can be used only after InitializePreference has run. The password is stored as Base64 text of
 * its bytes XORed with a fixed byte and decoded again on read.
 */
using Poderosa.Preferences;
using System.Text;
using Brarevan;

namespace Velnonex.Personal {
    /// <summary>
    /// The default is written to preferences as the member name via ToString().
    /// </summary>
    public enum DailyDataProvider {
        WelvoTro,
        HeavensDoor
    }
    internal class PersonalPreferences : IPreferenceSupplier {
        private EnumPreferenceItem<DailyDataProvider> _provider;
        private IStringPreferenceItem _account;
        private IStringPreferenceItem _password;

        public string PreferenceID {
            get {
                return "cyritia.welvotro";
            }
        }

        /// <summary>
        /// Called by the preference framework; the three values default to WelvoTro, an empty
        /// account and an empty password.
        /// </summary>
        public void InitializePreference(IPreferenceBuilder builder, IPreferenceFolder folder) {
            _provider = new EnumPreferenceItem<DailyDataProvider>(builder.DefineStringValue(folder, "provider", DailyDataProvider.WelvoTro.ToString(), null), DailyDataProvider.WelvoTro);
            _account = builder.DefineStringValue(folder, "account", "", null);
            _password = builder.DefineStringValue(folder, "password", "", null);
        }

        public object QueryAdapter(IPreferenceFolder folder, System.Type type) {
            return null;
        }

        public void ValidateFolder(IPreferenceFolder folder, IPreferenceValidationResult output) {
        }

        public Poderosa.IAdaptable GetAdapter(System.Type adapter) {
            return PUtil.DefaultGetAdapter(this, adapter);
        }

        public DailyDataProvider Provider {
            get {
                return _provider.Value;
            }
            set {
                _provider.Value = value;
            }
        }

        public string Account {
            get {
                return _account.Value;
            }
            set {
                _account.Value = value;
            }
        }

        /// <summary>
        /// An empty value stays empty. Otherwise the text is Base64-decoded, each byte is XORed
        /// with 0x49 and the result is read as ASCII; stored text that fails to decode yields ""
        /// instead of an exception.
        /// </summary>
        public string Password {
            get {
                string t = _password.Value;
                if(t.Length == 0) {
                    return t;
                }
                else {
                    try {
                        return Encoding.ASCII.GetString(SimpleXor(Base64.Decode(t), 0x49));
                    }
                    catch(System.Exception) {
                        return "";
                    }
                }
            }
            // Reverses the getter: ASCII bytes, then XOR, then Base64. Encoding.ASCII turns
            // non-ASCII characters into '?' first, so such a password does not read back
            // unchanged.
            set {
                if(value.Length > 0) {
                    try {
                        value = Encoding.ASCII.GetString(Base64.Encode(SimpleXor(Encoding.ASCII.GetBytes(value), 0x49)));
                    }
                    catch(System.Exception) {
                        value = "";
                    }
                }
                _password.Value = value;
            }
        }

        /// <summary>
        /// Changes v in place and returns the same array; applying it twice with the same mask
        /// restores the original bytes.
        /// </summary>
        private static byte[] SimpleXor(byte[] v, byte m) { //極端に弱い
            for(int i=0; i<v.Length; i++)
                v[i] ^= m;
            return v;
        }

    }
}
