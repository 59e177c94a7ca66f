/*
 * Describes a named, typed local variable tied to a fixed stack slot, and reading it returns
 * whatever sits at that index in the context's stack. A shared empty array serves callers that
 * need a variable list with no entries.
 */
using System;

using Velnonex.Values;

namespace Velnonex.Evaluators {
	public class LocalVariable : INamedValue {
		static LocalVariable[] _emptyArray = new LocalVariable[0];

		private string _name;
		private BT _type;
		private int _index;

		public LocalVariable(string name, BT type, int index) {
			_name = name;
			_type = type;
			_index = index;
		}

		public BT BT {
			get {
				return _type;
			}
		}

		public string Name {
			get {
				return _name;
			}
		}

		public int Index {
			get {
				return _index;
			}
		}

		public BV GetValue(EvalContext ctx) {
			return ctx.Stack.GetAt(_index);
		}

		public static LocalVariable[] EmptyArray {
			get {
				return _emptyArray;
			}
		}
	}
}
