/*
 * Three modes for evening-session handling: Preference, Default and Daytime.
 */
namespace Velnonex.Data {
    public enum EveningSessionAware {
        Preference,
        Default,
        Daytime
    }
}
