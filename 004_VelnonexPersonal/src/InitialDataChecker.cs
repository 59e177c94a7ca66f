/*
 * Once the first main window is loaded, checks the data home for the daily file 0201. If the file
 * is absent, runs the data initialization command against that window. Every other window event is
 * ignored.
 */
using System;
using System.IO;
using Poderosa;
using Poderosa.Preferences;
using Poderosa.Commands;
using Poderosa.Forms;

namespace Velnonex.Personal
{
    //起動時にデータが存在しない場合にInitDataを走らせる

    internal class InitialDataChecker : IMainWindowEventHandler
    {
        /// <summary>
        /// 0201 is the code HeavensDoorDataUpdateProcess maps TOPIX to; the absence of this one
        /// file alone triggers initialization.
        /// </summary>
        public void OnFirstMainWindowLoaded(IPoderosaMainWindow window)
        {
            string data_home = PersonalPlugin.Instance.VelnonexEnvironment.DataHomeDir;
            if (!File.Exists(Path.Combine(data_home, "daily", "0201")))
                PersonalPlugin.Instance.CoreServices.CommandManager.Execute(DataManagementCommands.InitDataCommand, window);
        }

        public void OnMainWindowLoaded(IPoderosaMainWindow window){}
        public void OnMainWindowUnloaded(IPoderosaMainWindow window){}
        public void OnLastMainWindowUnloaded(IPoderosaMainWindow window) {}
        public void OnStartShutdown() {}
        public void OnAllWindowsLoaded() {}
        /// <summary>
        /// Never vetoes closing the last window.
        /// </summary>
        public bool AskCancelClosingLastWindow(IPoderosaMainWindow window) { return false; }
        public IAdaptable GetAdapter(Type adapter) { return this; }
    }
}
