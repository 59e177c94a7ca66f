// Stand-in for the Poderosa platform: namespaces the program imports, each with at least one type.
namespace Poderosa.Util {
    public enum LogType {
        Info,
        Warning,
        Error
    }
}
