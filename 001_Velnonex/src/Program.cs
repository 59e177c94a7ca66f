/*
 * Starts the desktop terminal application: it turns on visual styles, sets the plugin environment
 * keys and edition information, and adds a per-user data path argument. It then creates the
 * Poderosa application, turns off four named plugins and starts it. Any exception along the way is
 * passed to the runtime reporter.
 */
using System;
using System.Windows.Forms;
using Poderosa;
using Poderosa.Boot;
using Poderosa.Plugins;
using Microsoft.Win32;

namespace Velnonex
{
    /// <summary>
    /// Main
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Stays null when creation fails, and Main then returns without starting anything.
        /// </summary>
        private static IPoderosaApplication _poderosaApplication;

        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            PoderosaPluginEnv.MODULE_FILENAME_KEY = "Tactico";
            PoderosaPluginEnv.WINDOW_CAPTION_KEY = "Tactico";

            // バージョン情報の初期化
            var eidtion = VelnonexEditions.WelvoTroPersonal;
            VelnonexVersionInfo.Init(eidtion, VelnonexVersionCategory.Regular);

            try
            {
                // ユーザーデータパスをユーザーアプリケーションデータのパスに設定
                string[] eargs = new string[args.Length + 2];
                // The user's arguments keep their order, and the last two slots hold "-p" and the
                // path, so with two arguments the array has four entries, at indices 0–3.
                Array.Copy(args, eargs, args.Length);
                eargs[eargs.Length - 2] = "-p";
                eargs[eargs.Length - 1] = String.Concat(
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                    @"\",
                    VelnonexVersionInfo.USER_DATA_PATH);

                _poderosaApplication = PoderosaStartup.CreatePoderosaApplication(eargs);
                if (_poderosaApplication == null)
                    return;

                IPoderosaWorld poderosaWorld = (IPoderosaWorld)_poderosaApplication.GetAdapter(typeof(IPoderosaWorld));
                IPluginManager pluginManager = poderosaWorld.PluginManager;
                // Plugins are disabled after the application is created but before Start is
                // called.
                pluginManager.DisablePlugin(new string[] {
                    "zenmelio.tactico",
                    "jp.co.dravavan.tactico.figureBoard",
                    "jp.co.dravavan.tactico.alert",
                    "jp.co.dravavan.tactico.ordering"});

                _poderosaApplication.Start();
            }
            catch (Exception ex)
            {
                // This catches failures from argument setup, creation, plugin changes and Start
                // alike.
                RuntimeUtil.ReportException(ex);
            }
        }
    }
}
