/*
 * Collects the state for compiling one evaluator: the context type, argument and local slots,
 * invoke argument buffer sizes, referenced parameters and values captured from an enclosing
 * context. Initialize puts arguments at the front of _locals, DefineLocal appends further slots,
 * and Arguments and Intermediates split the list at _argumentCount. Name resolution checks the
 * locals first, then an outer context given through SetExternalValueHolders, then the static
 * _root. _root must be assigned before any lookup.
 */
using System;
using System.Collections.Generic;
using Velnonex.Script;
using Velnonex.Values;
using static Velnonex.Values.BMethod;

namespace Velnonex.Evaluators {
	public class EvaluatorBuildContext {
		private BT _currentType;
		private int _argumentCount;
		private List<LocalVariable> _locals; //ローカル変数が配列を参照渡しかスタックにpush/popするか

		private List<int> _invokeArgSizes; //Invokeの引数につかうメモリ
		private List<ExternalBoundValueTag> _externalContextValues; //実行時コンテキストでのパラメータ参照

		private EvaluatorBuildContext _externalValuesHolder; //Letのコンパイル時にLet外のlocalsを持る

		private IParameterProvider _parameterHolder;
		private List<INamedValue> _referredParameters; //参照されたパラメータのリスト

		public EvaluatorBuildContext(IParameterProvider parameterHolder) {
			_parameterHolder = parameterHolder;
			_locals = new List<LocalVariable>();
			_externalContextValues = new List<ExternalBoundValueTag>();
			_invokeArgSizes = new List<int>();
			_referredParameters = new List<INamedValue>();
		}

		/// <summary>
		/// Resets only the locals and referred parameters; invoke sizes and captured values are
		/// kept. Arguments take slots 0 to Length-1, and a null array means no arguments.
		/// </summary>
		public void Initialize(BT context, LocalVariable[] arguments) {
			_currentType = context;
			_locals.Clear();
			_referredParameters.Clear();

			if (arguments == null) {
				_argumentCount = 0; //for IL Starter
				return;
			}

			_argumentCount = arguments.Length;
			foreach (LocalVariable d in arguments) {
				_locals.Add(d);
			}
		}

		/// <summary>
		/// Each parameter becomes a LocalVariable whose index equals its position, with its type
		/// description converted through _root.
		/// </summary>
		public void Initialize(BT context, ParameterListDefinition arg_def) {
			List<LocalVariable> ma = new List<LocalVariable>();
			for (int i = 0; i < arg_def.Count; i++) {
				LocalVariable l = new LocalVariable(arg_def.NameAt(i), TypeDescToBT(arg_def.TypeDescAt(i)), i);
				ma.Add(l);
			}

			Initialize(context, ma.ToArray());
		}


		//代入先のローカルを見つける
		private LocalVariable FindLocal(string name) {
			foreach (LocalVariable d in _locals) {
				if (d.Name == name)
					return d;
			}
			return null;
		}

		public IParameterProvider ParameterProvider {
			get {
				return _parameterHolder;
			}
		}

		/// <summary>
		/// Returns null when there is no provider or no such parameter. Each distinct parameter
		/// found is recorded once in the referred list.
		/// </summary>
		public INamedValue GetParameter(string name) {
			if (_parameterHolder == null)
				return null;
			INamedValue nv = _parameterHolder.FindParameter(name);
			if (nv == null)
				return null;

			if (!_referredParameters.Contains(nv))
				_referredParameters.Add(nv);
			return nv;
		}

		/// <summary>
		/// A name found in the outer context is copied into a new local of the same name and type,
		/// and the pair is recorded. Later lookups of that name then hit the new local directly, so
		/// the capture happens once per name.
		/// </summary>
		public NamedValueCollection ResolveValue(string name) {
			LocalVariable lv = FindLocal(name);
			if (lv != null)
				return new NamedValueCollection(lv);

			if (_externalValuesHolder != null) {
				lv = _externalValuesHolder.FindLocal(name);
				if (lv != null) {
					int index = DefineLocal(lv.Name, lv.BT);
					ExternalBoundValueTag external = new ExternalBoundValueTag(lv, _locals[index]);
					_externalContextValues.Add(external);
					return new NamedValueCollection(external.internalVar);
				}
			}
			return _root.Resolve(name, _currentType);
		}
		public IBSystemFunction ResolveSystemFunction(string name) {
			return _root.ResolveSystem(name, _currentType);
		}

		/// <summary>
		/// Unnamed locals skip the duplicate check, so any number of them can be defined, while a
		/// repeated non-empty name throws. Slots follow the arguments: with two arguments, the
		/// first DefineLocal returns 2.
		/// </summary>
		public int DefineLocal(string name, BT type) {
			if (name.Length > 0) {
				INamedValue n = FindLocal(name);
				if (n != null)
					throw new ScriptException(string.Format("変数 {0} の重複定義があります", name));
			}

			_locals.Add(new LocalVariable(name, type, _locals.Count));
			return _locals.Count - 1;
		}
		/// <summary>
		/// Returns the slot number for this request; slots are handed out in call order starting at
		/// 0.
		/// </summary>
		public int AllocateInvokeArgMemory(int size) {
			_invokeArgSizes.Add(size);
			return _invokeArgSizes.Count - 1;
		}
		public void SetExternalValueHolders(EvaluatorBuildContext ext) {
			_externalValuesHolder = ext;
		}

		public BT ContextType {
			get {
				return _currentType;
			}
			set {
				_currentType = value;
			}
		}

		public BT TypeDescToBT(TypeDesc t) {
			return _root.TypeDescToBT(t);
		}

		public List<INamedValue> GetReferredParameters() {
			return _referredParameters;
		}

		//データ構造
		public LocalVariable[] Intermediates {
			get {
				LocalVariable[] r = new LocalVariable[_locals.Count - _argumentCount];
				_locals.CopyTo(_argumentCount, r, 0, r.Length);
				return r;
			}
		}
		public LocalVariable[] Arguments {
			get {
				LocalVariable[] r = new LocalVariable[_argumentCount];
				_locals.CopyTo(0, r, 0, _argumentCount);
				return r;
			}
		}
		public int[] InvokeArgSizes {
			get {
				return _invokeArgSizes.ToArray();
			}
		}
		public ExternalBoundValueTag[] ExternalContextValues {
			get {
				return _externalContextValues.ToArray();
			}
		}

		//Startupで初期化されるデータ。Evaluatorのコンパイルサブシステムからもアクセスされる
		internal static ValueSystemRoot _root;
	}
}
