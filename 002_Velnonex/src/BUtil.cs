/*
 * Gathers static helpers that tie Velnonex to the Poderosa host: adapter lookup, message boxes,
 * main-thread checks and marshaling, and creating objects from type names. Each helper reaches the
 * host through VelnonexPlugin.Instance, which is null when no plugin is running. UnderUnitTest
 * reports that state, and DefaultGetAdapter returns null in it, while the message-box and thread
 * helpers need a running plugin with a main window. UI work from other threads goes to a main
 * window through Control.Invoke, which blocks the caller until the UI thread has run it.
 */
using System;
using System.Windows.Forms;

using Poderosa;

using Velnonex.Environment;

namespace Velnonex {
    /// <summary>
    /// Velnonex内部で使われるユーティリティ
    /// </summary>
    public static class BUtil {
        /// <summary>
        /// Forwards to Poderosa's adapter manager; with no plugin instance, as under unit tests, it
        /// returns null without looking anything up.
        /// </summary>
        public static IAdaptable DefaultGetAdapter(IAdaptable obj, Type adapter) {
            VelnonexPlugin p = VelnonexPlugin.Instance;
            return p == null ? null : p.PoderosaWorld.AdapterManager.GetAdapter(obj, adapter);
        }

        public static void ShowWarningMessageBox(string message) {
            ShowMessageBox(null, message, MessageBoxIcon.Exclamation);
        }
        public static void ShowWarningMessageBox(Control location, string message)
        {
            ShowMessageBox(location, message, MessageBoxIcon.Exclamation);
        }
        public static void ShowInformationMessageBox(string message)
        {
            ShowMessageBox(null, message, MessageBoxIcon.Information);
        }
        /// <summary>
        /// On the UI thread the box is owned by the form that holds location, or is unowned if
        /// location is null or sits on no form. From another thread the same call is run again on
        /// the main window through Invoke, so the caller waits until the user closes the box; if
        /// that window is already disposed, nothing is shown.
        /// </summary>
        public static void ShowMessageBox(Control location, string message, MessageBoxIcon icon) {
            if (IsExecutingInMainThread) {
                Form f = location == null ? null : location.FindForm();
                if (f == null) MessageBox.Show(message, VelnonexVersionInfo.APPLICATION_CAPTION, MessageBoxButtons.OK, icon);
                else MessageBox.Show(f, message, VelnonexVersionInfo.APPLICATION_CAPTION, MessageBoxButtons.OK, icon);
            }
            else {
                Form owner = Velnonex.Environment.VelnonexPlugin.Instance.MainWindow as Form;
                if (!owner.IsDisposed) owner.Invoke(new ShowMessageBoxDelegate(ShowMessageBox), new object[] { location, message, icon });
            }
        }
        public delegate void ShowMessageBoxDelegate(Control location, string message, MessageBoxIcon icon);

        public static bool IsExecutingInMainThread {
            get {
                // InvokeRequired is false only on the thread that created the main window's
                // handle, so this is true on the UI thread.
                return !(Velnonex.Environment.VelnonexPlugin.Instance.MainWindow as Control).InvokeRequired;
            }
        }

        public static bool UnderUnitTest {
            get {
                return Velnonex.Environment.VelnonexPlugin.Instance == null;
            }
        }
        public static bool UnderApplication {
            get {
                return !UnderUnitTest;
            }
        }

        /// <summary>
        /// 名前から型を復元してコンストラクタを呼ぶ。
        /// fullname_or_asm_qualifiedで渡される名前に従って次の解決のし方を行う。
        /// 1.referredを指定しfullname_or_asm_qualifiedがネームスペース付きの名前としてreferredのアセンブリ内からの型解決を行う
        /// 2.referredが指定されていなかったり、解決できなかった場合はType.GetType()で解決する。
        /// </summary>
        public static object CreateObjectFromName(Type asm_referer, string fullname_or_asm_qualified) {
            Type t = null;
            if (asm_referer != null) {
                t = asm_referer.Assembly.GetType(fullname_or_asm_qualified); //arg. MyNamespace.MyClass 通常はこっち
            }
            if (t == null) {
                t = Type.GetType(fullname_or_asm_qualified); //arg. Namespace.Class, AssemblyName カレントアプリケーションにアセンブリがロードされている事を前提としている
            }
            if (t == null) {
                throw new ArgumentException(String.Format("型 {0} が見つかりません", fullname_or_asm_qualified));
            }
            // Assembly.CreateInstance uses the type's public parameterless constructor and throws
            // MissingMethodException if the type has none.
            return t.Assembly.CreateInstance(t.FullName);
        }

        ///<summary>メインスレッドからのみ呼び出すことが必要なメソッドを呼び出す場合に、確実にメインスレッドからの呼び出しであることを保証する。
        ///アプリケーション終了中や、有効なメインウィンドウが無い場合は、呼ばれない。</summary>
        public static void InvokeOnMainThread(Delegate method, params object[] parameters) {
            // Returns without calling method while the application is exiting, so delegates queued
            // during shutdown are dropped without notice.
            if (VelnonexPlugin.Instance.PoderosaApplication.IsExitingApplication)
                return;
            Poderosa.Forms.IPoderosaMainWindow[] wins = VelnonexPlugin.Instance.WindowManager.MainWindows;
            Control ctl = null;
            // The first main window whose control is not disposed becomes the target; if there are
            // no windows or every one is disposed, method is never called.
            foreach (Poderosa.Forms.IPoderosaMainWindow win in wins) {
                Control c = win.AsControl();
                if (!c.IsDisposed) {
                    ctl = c;
                    break;
                }
            }
            if (ctl == null)
                return;
            try {
                // Invoke is synchronous: the caller blocks until method has run on the UI thread.
                // A window disposed between the check and the call raises ObjectDisposedException,
                // which is ignored; any other exception goes to RuntimeUtil.ReportException and is
                // not rethrown.
                ctl.Invoke(method, parameters);
            }
            catch (ObjectDisposedException) {
            }
            catch (Exception e) {
                RuntimeUtil.ReportException(e);
            }

        }
    }
}
