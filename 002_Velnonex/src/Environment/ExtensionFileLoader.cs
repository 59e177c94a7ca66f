/*
 * Loads extension kit files into the shared schema root during start-up. RunBootProcedure unloads
 * the root and parses the kit files on a thread-pool thread. Join waits for that thread, then
 * calls Load on each kit, drops any that throw and logs their messages. If no file supplies a kit
 * with id strategy_editor, a default kit is created and set as the GUI-edited kit.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using System.IO;
using Poderosa;
using Velnonex.Screening;
using Brarevan;
using Brarevan.ORT;

namespace Velnonex.Environment {
	public class ExtensionFileLoader : IVelnonexBootProcedure {
		private ManualResetEvent _event;
		private IVelnonexLoadingLog _log;
		private SchemaRoot _schemaRoot;

		public void RunBootProcedure(IAdaptable server, IVelnonexLoadingLog log) {
			_log = log;
			_schemaRoot = VelnonexRoot.SchemaRoot;
			_schemaRoot.Unload();
			// The event must exist before the work item is queued, because AsyncLoadMain sets it
			// and Join waits on it.
			_event = new ManualResetEvent(false);
			ThreadPool.QueueUserWorkItem(new WaitCallback(AsyncLoadMain));
		}

		//テスト用に使用
		public SchemaRoot Reload(IVelnonexLoadingLog log) {
			_log = log;
			_schemaRoot = VelnonexRoot.SchemaRoot.CreateNewRoot();
			LoadMain();
			return _schemaRoot;
		}



		public void Join() {
			_event.WaitOne();
			// The event is closed after the wait, so Join can run only once per RunBootProcedure.
			_event.Close(); 

			List<ExtensionKit> bads = new List<ExtensionKit>();
			foreach(ExtensionKit ekit in _schemaRoot.EnumExtensionKits()) {
				try {
					ekit.Load();
				}
				catch(Exception ex) {
					bads.Add(ekit);
					_log.Add(ex.Message);
				}
			}
			// Failed kits are removed only after the loop has finished enumerating the kits.
			foreach(ExtensionKit ekit in bads) {
				_schemaRoot.RemoveExtensionKitDirect(ekit);
			}
		}

		private void AsyncLoadMain(object state) {
			try {
				LoadMain();
			}
			finally {
				// The event is set in finally, so Join is released even when loading throws.
				_event.Set();
			}
		}

		private void LoadMain() {
			LoadExtensionKitsFromDir(VelnonexRoot.PathInfo.ExtensionDir);
			LoadExtensionKitsFromDir(VelnonexRoot.PathInfo.DataHomeDir + "extension"); 

			if(_schemaRoot.GUIEditExtensionKit==null) {
				IAutoTradingFeature feature = ScreeningPlugin.Instance.AutoTradingFeature;
				
				ExtensionKit ekit = null;
				
				if(feature==null) {
					ekit = new ExtensionKit(""); 
				}
				else {
					ekit = feature.CreateInitialExtensionKit();
				}
				
				if(ekit!=null) {
					ekit.id.SetValue("strategy_editor");
					_schemaRoot.AddFixedExtensionKit(ekit);
					_schemaRoot.SetGUIEditExtensionKit(ekit);
				}
			}
		}

		private void LoadExtensionKitsFromDir(string dir)  {
			if(!Directory.Exists(dir)) 
				return;

			string[] files;
			// Both *.tactico and *.xml files are read, with .tactico first. A file that fails to
			// parse is logged and skipped.
			files = Directory.GetFiles(dir, "*.tactico");
			foreach(string f in files)
				LoadOneExtensionFile(f);
			files = Directory.GetFiles(dir, "*.xml");
			foreach(string f in files)
				LoadOneExtensionFile(f);
		}

		private void LoadOneExtensionFile(string filename) {
			XmlReader reader = null;
			try {
				XmlTextReader textReader = new XmlTextReader(new FileStream(filename, FileMode.Open, FileAccess.Read));
				// With no resolver, external references such as DTDs are not fetched.
				textReader.XmlResolver = null;
				reader = textReader;
				XmlORReader orr = new XmlORReader(filename, reader);
				ExtensionKit ekit = new ExtensionKit(filename);

				orr.Read(_schemaRoot.ExtensionKitSchema, ekit);
				_schemaRoot.AddFixedExtensionKit(ekit);

				// If several files use this id, the last one read is the last passed to
				// SetGUIEditExtensionKit.
				if(ekit.id.ParseMandatoryString() == "strategy_editor")
					_schemaRoot.SetGUIEditExtensionKit(ekit);
			}
			catch(Exception ex) {
				_log.Add(ex.Message);
			}
			finally {
				if(reader!=null)
					reader.Close();
			}
		}

	}
	
	
}
