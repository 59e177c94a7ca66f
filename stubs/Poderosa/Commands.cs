// Stand-in for the Poderosa platform: commands, categories, key binds and menu contracts (Poderosa.Commands).
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Poderosa.Commands {
    public enum CommandResult {
        Succeeded,
        Failed,
        Failed_NotApplicable,
        Ignored,
        Cancelled
    }

    // placeholder: only named by an alias
    public enum KeyAction {
        None
    }

    public delegate CommandResult ExecuteDelegate(ICommandTarget target);
    public delegate bool CanExecuteDelegate(ICommandTarget target);

    public interface ICommandTarget : IAdaptable {
    }

    public interface IPoderosaCommand : IAdaptable {
        CommandResult InternalExecute(ICommandTarget target, params IAdaptable[] args);
        bool CanExecute(ICommandTarget target);
    }

    public interface IGeneralCommand : IPoderosaCommand {
        string CommandID { get; }
        string Description { get; }
        Keys DefaultShortcutKey { get; }
        ICommandCategory CommandCategory { get; }
    }

    public interface ICommandCategory {
        string Name { get; }
    }

    public class CommandCategories {
        public ICommandCategory File = new CommandCategory("File");
        public ICommandCategory Dialogs = new CommandCategory("Dialogs");

        private class CommandCategory : ICommandCategory {
            private readonly string _name;
            public CommandCategory(string name) {
                _name = name;
            }
            public string Name {
                get { return _name; }
            }
        }
    }

    // shortcut keys of the general commands
    public interface IKeyBinds {
        void ResetToDefault();                      // every registered command gets its DefaultShortcutKey
        Keys GetKey(IGeneralCommand command);       // Keys.None when it has none
        IGeneralCommand FindCommand(Keys key);      // null when no command is bound to the key
    }

    public interface ICommandManager {
        void Register(IGeneralCommand command);
        IGeneralCommand Find(string commandID);
        CommandResult Execute(IPoderosaCommand command, ICommandTarget target, params IAdaptable[] args);
        CommandCategories CommandCategories { get; }
        IKeyBinds CurrentKeyBinds { get; }
    }

    public class PoderosaCommandImpl : IPoderosaCommand {
        private readonly ExecuteDelegate _execute;
        private readonly CanExecuteDelegate _canExecute;

        public PoderosaCommandImpl() {
        }
        public PoderosaCommandImpl(ExecuteDelegate execute) {
            _execute = execute;
        }
        public PoderosaCommandImpl(ExecuteDelegate execute, CanExecuteDelegate canExecute) {
            _execute = execute;
            _canExecute = canExecute;
        }

        public virtual CommandResult InternalExecute(ICommandTarget target, params IAdaptable[] args) {
            return _execute == null ? CommandResult.Ignored : _execute(target);
        }
        public virtual bool CanExecute(ICommandTarget target) {
            return _canExecute == null || _canExecute(target);
        }
        public virtual IAdaptable GetAdapter(Type adapter) {
            return adapter.IsInstanceOfType(this) ? this : null;
        }
    }

    public class GeneralCommandImpl : PoderosaCommandImpl, IGeneralCommand {
        private readonly string _id;
        private readonly string _description;
        private readonly ICommandCategory _category;
        private Keys _defaultKey;

        public GeneralCommandImpl(string id, string description, ICommandCategory category, ExecuteDelegate execute)
            : this(id, description, category, execute, null) {
        }
        public GeneralCommandImpl(string id, string description, ICommandCategory category, ExecuteDelegate execute, CanExecuteDelegate canExecute)
            : base(execute, canExecute) {
            _id = id;
            _description = description;
            _category = category;
        }

        public GeneralCommandImpl SetDefaultShortcutKey(Keys key) {
            _defaultKey = key;
            return this;
        }

        public string CommandID {
            get { return _id; }
        }
        public string Description {
            get { return _description; }
        }
        public Keys DefaultShortcutKey {
            get { return _defaultKey; }
        }
        public ICommandCategory CommandCategory {
            get { return _category; }
        }
    }

    internal class CommandManager : ICommandManager, IKeyBinds {
        private readonly List<IGeneralCommand> _commands = new List<IGeneralCommand>();
        private readonly Dictionary<string, IGeneralCommand> _byID = new Dictionary<string, IGeneralCommand>();
        private readonly Dictionary<Keys, IGeneralCommand> _byKey = new Dictionary<Keys, IGeneralCommand>();
        private readonly CommandCategories _categories = new CommandCategories();

        public void Register(IGeneralCommand command) {
            if (_byID.ContainsKey(command.CommandID))
                _commands.Remove(_byID[command.CommandID]);
            _byID[command.CommandID] = command;
            _commands.Add(command);
            Bind(command);
        }

        public IGeneralCommand Find(string commandID) {
            IGeneralCommand c;
            return commandID != null && _byID.TryGetValue(commandID, out c) ? c : null;
        }

        // failures are reported here and come back as Failed
        public CommandResult Execute(IPoderosaCommand command, ICommandTarget target, params IAdaptable[] args) {
            if (command == null)
                return CommandResult.Failed;
            try {
                return command.InternalExecute(target, args ?? new IAdaptable[0]);
            }
            catch (Exception ex) {
                RuntimeUtil.ReportException(ex);
                return CommandResult.Failed;
            }
        }

        public CommandCategories CommandCategories {
            get { return _categories; }
        }
        public IKeyBinds CurrentKeyBinds {
            get { return this; }
        }

        public void ResetToDefault() {
            _byKey.Clear();
            foreach (IGeneralCommand c in _commands)
                Bind(c);
        }

        private void Bind(IGeneralCommand c) {
            if (c.DefaultShortcutKey != Keys.None && !_byKey.ContainsKey(c.DefaultShortcutKey))
                _byKey.Add(c.DefaultShortcutKey, c);
        }

        public Keys GetKey(IGeneralCommand command) {
            foreach (KeyValuePair<Keys, IGeneralCommand> p in _byKey) {
                if (p.Value == command)
                    return p.Key;
            }
            return Keys.None;
        }

        public IGeneralCommand FindCommand(Keys key) {
            IGeneralCommand c;
            return _byKey.TryGetValue(key, out c) ? c : null;
        }
    }

    // ---- menus ----
    public interface IPoderosaMenu : IAdaptable {
        string Text { get; }
        bool IsEnabled(ICommandTarget target);
        bool IsChecked(ICommandTarget target);
    }

    public interface IPoderosaMenuFolder : IPoderosaMenu {
        IPoderosaMenuGroup[] ChildGroups { get; }
    }

    public interface IPoderosaMenuItem : IPoderosaMenu {
        IPoderosaCommand AssociatedCommand { get; }
    }

    public interface IPoderosaMenuGroup : IAdaptable {
        IPoderosaMenu[] ChildMenus { get; }
        bool IsVolatileContent { get; }     // ChildMenus is read anew whenever the menu opens
        bool ShowSeparator { get; }         // a separator before this group
    }

    public class PoderosaMenuGroupImpl : IPoderosaMenuGroup {
        private readonly IPoderosaMenu[] _children;
        private readonly bool _showSeparator;

        public PoderosaMenuGroupImpl()
            : this(new IPoderosaMenu[0], true) {
        }
        public PoderosaMenuGroupImpl(params IPoderosaMenu[] children)
            : this(children, true) {
        }
        public PoderosaMenuGroupImpl(IPoderosaMenu[] children, bool showSeparator) {
            _children = children ?? new IPoderosaMenu[0];
            _showSeparator = showSeparator;
        }

        public virtual IPoderosaMenu[] ChildMenus {
            get { return _children; }
        }
        public virtual bool IsVolatileContent {
            get { return false; }
        }
        public virtual bool ShowSeparator {
            get { return _showSeparator; }
        }
        public virtual IAdaptable GetAdapter(Type adapter) {
            return adapter.IsInstanceOfType(this) ? this : null;
        }
    }

    public class PoderosaMenuItemImpl : IPoderosaMenuItem {
        private readonly IPoderosaCommand _command;
        private readonly string _text;

        public PoderosaMenuItemImpl(IPoderosaCommand command, string text) {
            _command = command;
            _text = text;
        }

        public IPoderosaCommand AssociatedCommand {
            get { return _command; }
        }
        public virtual string Text {
            get { return _text; }
        }
        public virtual bool IsEnabled(ICommandTarget target) {
            return true;
        }
        public virtual bool IsChecked(ICommandTarget target) {
            return false;
        }
        public virtual IAdaptable GetAdapter(Type adapter) {
            return adapter.IsInstanceOfType(this) ? this : null;
        }
    }
}
