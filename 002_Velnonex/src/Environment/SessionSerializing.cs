using System;
using System.Collections.Generic;
using System.Text;
using Poderosa;
using Poderosa.Forms;
using Poderosa.Sessions;

namespace Velnonex.Environment {
	/// <summary>
	/// The session layout kept in FixedPreferences.SessionFormat:
	/// "((SessionClassFullName,Position,(argument)),...)". Position is the window letter (A for the
	/// first main window), the pane number and T for the document the pane shows, F for the others;
	/// the argument is what the session writes in FormatSessionArgument. Sessions are made again
	/// through the registered IVelnonexSessionFactory whose SessionClassName is the class name.
	/// </summary>
	public static class SessionSerializing {
		public static void FormatSessionLayoutToStringBuilder(StringBuilder bld) {
			IPoderosaMainWindow[] windows = VelnonexPlugin.Instance.WindowManager.MainWindows;
			bld.Append('(');
			bool first = true;
			for(int w = 0; w < windows.Length; w++) {
				IPoderosaDocument active = windows[w].DocumentTabFeature.ActiveDocument;
				foreach(IPoderosaDocument doc in windows[w].DocumentTabFeature.Documents) {
					VelnonexSessionBase s = doc.OwnerSession as VelnonexSessionBase;
					if(s==null)
						continue;
					if(!first)
						bld.Append(',');
					first = false;
					bld.Append('(').Append(s.GetType().FullName).Append(',');
					bld.Append((char)('A' + w)).Append('0').Append(doc==active? 'T' : 'F').Append(",(");
					s.FormatSessionArgument(bld);
					bld.Append("))");
				}
			}
			bld.Append(')');
		}

		/// <summary>
		/// Starts the sessions of the layout in order in the first main window, then activates the
		/// ones marked T. A session whose class has no factory, or whose factory fails, is left out.
		/// </summary>
		public static void RestoreSessions(string layout) {
			List<string> items = SplitList(layout);
			if(items.Count==0)
				return;
			IVelnonexSessionFactory[] factories = (IVelnonexSessionFactory[])VelnonexPlugin.Instance.SessionFactoryPoint.GetExtensions();
			ISessionManager sm = VelnonexPlugin.Instance.SessionManager;
			IPoderosaMainWindow window = VelnonexPlugin.Instance.WindowManager.MainWindows[0];
			IPoderosaDocument toActivate = null;

			foreach(string item in items) {
				List<string> e = SplitList(item);
				if(e.Count!=3)
					continue;
				try {
					foreach(IVelnonexSessionFactory f in factories) {
						if(f.SessionClassName==e[0]) {
							VelnonexSessionBase session = f.CreateSession(Unwrap(e[2]));
							if(session==null)
								break;
							sm.StartNewSession(session, window.ViewManager.GetCandidateViewForNewDocument());
							if(e[1].EndsWith("T"))
								toActivate = session.IPoderosaDocument;
							break;
						}
					}
				}
				catch(Exception ex) {
					RuntimeUtil.SilentReportException(ex);
				}
			}
			if(toActivate!=null)
				sm.ActivateDocument(toActivate, ActivateReason.InternalAction);
		}

		/// <summary>
		/// "(a,(b,c),d)" gives "a", "(b,c)", "d"; a text not in parentheses gives nothing.
		/// </summary>
		private static List<string> SplitList(string text) {
			List<string> result = new List<string>();
			text = text==null? "" : text.Trim();
			if(text.Length<2 || text[0]!='(' || text[text.Length-1]!=')')
				return result;
			int depth = 0;
			int start = 1;
			for(int i = 1; i < text.Length-1; i++) {
				char c = text[i];
				if(c=='(')
					depth++;
				else if(c==')')
					depth--;
				else if(c==',' && depth==0) {
					result.Add(text.Substring(start, i-start).Trim());
					start = i+1;
				}
			}
			string last = text.Substring(start, text.Length-1-start).Trim();
			if(last.Length>0 || result.Count>0)
				result.Add(last);
			return result;
		}

		private static string Unwrap(string arg) {
			return arg.Length>=2 && arg[0]=='(' && arg[arg.Length-1]==')'? arg.Substring(1, arg.Length-2) : arg;
		}
	}
}
