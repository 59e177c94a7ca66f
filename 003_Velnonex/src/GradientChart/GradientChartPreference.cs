/*
 * Defines four comma-separated string preferences under the plugin's ID: the stock lists and the
 * reference lists for daily and hourly gradient charts. Each is exposed as a read-write property
 * that passes straight through to the stored item. The stock lists default to three currency pairs
 * and the reference lists to empty, which yields no relative lines.
 */
using System;
using Poderosa;
using Poderosa.Plugins;
using Poderosa.Preferences;
using Poderosa.Util;

namespace Velnonex.GradientChart {
    public class GradientChartPreference : IPreferenceSupplier, IAdaptable {
        private IStringPreferenceItem _fxDailyList;
        private IStringPreferenceItem _fxDailyReferenceList;
        private IStringPreferenceItem _fxHourlyList;
        private IStringPreferenceItem _fxHourlyReferenceList;
        public string PreferenceID {
            get {
                return GradientChartPlugin.PLUGIN_ID;
            }
        }
        /// <summary>
        /// Must run before any property is read, since the preference items stay null until then.
        /// </summary>
        public void InitializePreference(IPreferenceBuilder builder, IPreferenceFolder folder) {
            _fxDailyList = builder.DefineStringValue(folder, "FXDailyList", "USDJPY,EURJPY,GBPJPY", null);
            _fxDailyReferenceList = builder.DefineStringValue(folder, "FXDailyReferenceList", "", null);
            _fxHourlyList = builder.DefineStringValue(folder, "FXHourlyList", "USDJPY,EURJPY,GBPJPY", null);
            _fxHourlyReferenceList = builder.DefineStringValue(folder, "FXHourlyReferenceList", "", null);
        }
        public object QueryAdapter(IPreferenceFolder folder, Type type) {
            return null;
        }
        /// <summary>
        /// No validation is done here; the lists are parsed only when the session builds its
        /// subscription.
        /// </summary>
        public void ValidateFolder(IPreferenceFolder folder, IPreferenceValidationResult output) {
        }

        public IAdaptable GetAdapter(Type adapter) {
            return BUtil.DefaultGetAdapter(this, adapter);
        }

        public string FXDailyList {
            get {
                return _fxDailyList.Value;
            }
            set {
                _fxDailyList.Value = value;
            }
        }
        /// <summary>
        /// Read by the session as alternating stock code and colour entries.
        /// </summary>
        public string FXDailyReferenceList {
            get {
                return _fxDailyReferenceList.Value;
            }
            set {
                _fxDailyReferenceList.Value = value;
            }
        }
        public string FXHourlyList {
            get {
                return _fxHourlyList.Value;
            }
            set {
                _fxHourlyList.Value = value;
            }
        }
        public string FXHourlyReferenceList {
            get {
                return _fxHourlyReferenceList.Value;
            }
            set {
                _fxHourlyReferenceList.Value = value;
            }
        }
    }
}
