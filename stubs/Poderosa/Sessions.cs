// Stand-in for the Poderosa platform: sessions, documents, views and the session manager (Poderosa.Sessions).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Poderosa.Forms;

namespace Poderosa.Sessions {
    public enum ActivateReason {
        InternalAction,
        UserOperation,
        ByOperation
    }

    // A session owns documents. The host calls InternalStart once (the session registers its documents there
    // through host.RegisterDocument), InternalAttachView/InternalDetachView as a document is shown in or taken
    // out of a view (the session puts its content control into view.AsControl() and takes it out again),
    // and InternalTerminate once when the session is closed (after its attached document was detached).
    public interface ISession : IAdaptable {
        string Caption { get; }
        Image Icon { get; }
        void InternalStart(ISessionHost host);
        void InternalTerminate();
        void InternalAttachView(IPoderosaDocument document, IPoderosaView view);
        void InternalDetachView(IPoderosaDocument document, IPoderosaView view);
    }

    // what the host offers a started session
    public interface ISessionHost {
        void RegisterDocument(IPoderosaDocument document);      // a tab for it in the session's window
        IPoderosaForm GetParentFormFor(IPoderosaDocument document);
        void TerminateSession();                                // closes the session and its documents
    }

    // one tab; Caption and Icon are read for the tab whenever the host refreshes it
    public interface IPoderosaDocument : IAdaptable {
        ISession OwnerSession { get; }
        string Caption { get; }
        Image Icon { get; }
    }

    // a pane of a main window, made by the view factory (Poderosa.View.IViewFactory)
    public interface IPoderosaView : IAdaptable {
        Control AsControl();
    }

    public interface IActiveDocumentChangeListener {
        void OnDocumentActivated(IPoderosaMainWindow window, IPoderosaDocument document);
        void OnDocumentDeactivated(IPoderosaMainWindow window);
    }

    public interface ISessionListener {
        void OnSessionStart(ISession session);
        void OnSessionEnd(ISession session);
    }

    public interface ISessionManager {
        IEnumerable<ISession> AllSessions { get; }
        void StartNewSession(ISession session, IPoderosaView view);
        void ActivateDocument(IPoderosaDocument document, ActivateReason reason);
        void CloseSessionAndStartNewSessionAtPreviousPosition(ISession newSession, IPoderosaDocument oldDocument);
        void TerminateSession(ISession session);
        void CloseDocument(IPoderosaDocument document);         // closes its session
        void RefreshDocumentStatus(IPoderosaDocument document); // re-reads caption and icon
        void AddActiveDocumentChangeListener(IActiveDocumentChangeListener listener);
        void RemoveActiveDocumentChangeListener(IActiveDocumentChangeListener listener);
        void AddSessionListener(ISessionListener listener);
    }

    internal class SessionManager : ISessionManager {
        private class Host : ISessionHost {
            public ISession Session;
            public MainWindowForm Window;
            public int InsertAt = -1;
            public readonly List<IPoderosaDocument> Documents = new List<IPoderosaDocument>();
            public SessionManager Manager;

            public void RegisterDocument(IPoderosaDocument document) {
                Documents.Add(document);
                Window.InsertDocument(document, InsertAt);
                if (InsertAt >= 0)
                    InsertAt++;
            }
            public IPoderosaForm GetParentFormFor(IPoderosaDocument document) {
                return Window;
            }
            public void TerminateSession() {
                Manager.TerminateSession(Session);
            }
        }

        private readonly WindowManager _windows;
        private readonly List<ISession> _sessions = new List<ISession>();
        private readonly Dictionary<ISession, Host> _hosts = new Dictionary<ISession, Host>();
        private readonly List<IActiveDocumentChangeListener> _activeListeners = new List<IActiveDocumentChangeListener>();
        private readonly List<ISessionListener> _sessionListeners = new List<ISessionListener>();

        public SessionManager(WindowManager windows) {
            _windows = windows;
        }

        public IEnumerable<ISession> AllSessions {
            get { return _sessions.ToArray(); }
        }

        public void StartNewSession(ISession session, IPoderosaView view) {
            StartNewSession(session, view, -1);
        }

        private void StartNewSession(ISession session, IPoderosaView view, int position) {
            MainWindowForm w = _windows.WindowOf(view) ?? (MainWindowForm)_windows.ActiveWindow;
            Host h = new Host { Session = session, Window = w, InsertAt = position, Manager = this };
            _sessions.Add(session);
            _hosts.Add(session, h);
            session.InternalStart(h);
            h.InsertAt = -1;
            foreach (ISessionListener l in _sessionListeners.ToArray())
                l.OnSessionStart(session);
            if (h.Documents.Count > 0)
                ActivateDocument(h.Documents[0], ActivateReason.InternalAction);
        }

        public void ActivateDocument(IPoderosaDocument document, ActivateReason reason) {
            Host h = HostOf(document);
            if (h == null)
                return;
            MainWindowForm w = h.Window;
            IPoderosaDocument old = w.AttachedDocument;
            if (old != document) {
                if (old != null) {
                    old.OwnerSession.InternalDetachView(old, w.View);
                    w.AttachedDocument = null;
                    Fire(w, null);
                }
                document.OwnerSession.InternalAttachView(document, w.View);
                w.AttachedDocument = document;
            }
            w.ShowActiveDocument(document);
            if (old != document)
                Fire(w, document);
            if (reason == ActivateReason.UserOperation && !w.ContainsFocus)
                w.Activate();
        }

        public void CloseSessionAndStartNewSessionAtPreviousPosition(ISession newSession, IPoderosaDocument oldDocument) {
            Host h = HostOf(oldDocument);
            if (h == null) {
                StartNewSession(newSession, null, -1);
                return;
            }
            int position = h.Window.IndexOf(oldDocument);
            MainWindowForm w = h.Window;
            Terminate(h.Session, false);
            StartNewSession(newSession, w.View, position);
        }

        public void TerminateSession(ISession session) {
            Terminate(session, true);
        }

        public void CloseDocument(IPoderosaDocument document) {
            if (document != null && document.OwnerSession != null)
                Terminate(document.OwnerSession, true);
        }

        private void Terminate(ISession session, bool activateNext) {
            Host h;
            if (!_hosts.TryGetValue(session, out h))
                return;
            MainWindowForm w = h.Window;
            int position = -1;
            foreach (IPoderosaDocument d in h.Documents) {
                if (w.AttachedDocument == d) {
                    session.InternalDetachView(d, w.View);
                    w.AttachedDocument = null;
                    Fire(w, null);
                }
                position = w.RemoveDocument(d);
            }
            _hosts.Remove(session);
            _sessions.Remove(session);
            try {
                session.InternalTerminate();
            }
            catch (Exception ex) {
                RuntimeUtil.ReportException(ex);
            }
            foreach (ISessionListener l in _sessionListeners.ToArray())
                l.OnSessionEnd(session);
            if (activateNext && w.AttachedDocument == null) {
                IPoderosaDocument[] rest = w.Documents;
                if (rest.Length > 0)
                    ActivateDocument(rest[Math.Max(0, Math.Min(position, rest.Length - 1))], ActivateReason.InternalAction);
                else
                    w.ShowActiveDocument(null);
            }
        }

        // at exit: every session in reverse start order
        public void TerminateAll() {
            for (int i = _sessions.Count - 1; i >= 0; i--) {
                if (i < _sessions.Count)
                    Terminate(_sessions[i], false);
            }
        }

        public void RefreshDocumentStatus(IPoderosaDocument document) {
            Host h = HostOf(document);
            if (h != null)
                h.Window.RefreshTabs();
        }

        public void AddActiveDocumentChangeListener(IActiveDocumentChangeListener listener) {
            _activeListeners.Add(listener);
        }
        public void RemoveActiveDocumentChangeListener(IActiveDocumentChangeListener listener) {
            _activeListeners.Remove(listener);
        }
        public void AddSessionListener(ISessionListener listener) {
            _sessionListeners.Add(listener);
        }

        private Host HostOf(IPoderosaDocument document) {
            Host h;
            if (document == null || document.OwnerSession == null || !_hosts.TryGetValue(document.OwnerSession, out h))
                return null;
            return h.Documents.Contains(document) ? h : null;
        }

        private void Fire(MainWindowForm w, IPoderosaDocument activated) {
            foreach (IActiveDocumentChangeListener l in _activeListeners.ToArray()) {
                try {
                    if (activated == null)
                        l.OnDocumentDeactivated(w);
                    else
                        l.OnDocumentActivated(w, activated);
                }
                catch (Exception ex) {
                    RuntimeUtil.ReportException(ex);
                }
            }
            _windows.RefreshToolBar();
        }
    }
}
