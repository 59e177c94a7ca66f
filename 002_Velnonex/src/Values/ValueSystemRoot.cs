/*
 * The evaluation-time root. It owns the user, built-in and system function libraries and a
 * name-to-type map, and it resolves function and type names. The constructor creates the
 * libraries, stores itself in the static _root fields of FunctionLibrary and
 * EvaluatorBuildContext, and then registers the Velnonex types. Building a second instance
 * therefore replaces the root those classes see.
 */
using System.Collections.Generic;
using Velnonex.Evaluators;
using Velnonex.Script;

namespace Velnonex.Values {

    /// <summary>
    /// 評価時ルート名前空間と、定義されている関数・定数等へのルートを提供します。
    /// </summary>
    public class ValueSystemRoot {
        private SystemFunctionLibrary _system;
        private BuiltInFunctionLibrary _builtIn;
        private FunctionLibrary _user;

        /// <summary>
        /// Filled by RegisterType and RegisterExternalType.
        /// </summary>
        private Dictionary<string, BT> _nameMap;

        /// <summary>
        /// ValueSystemRootを作成します。
        /// </summary>
        public ValueSystemRoot() {
            _builtIn = new BuiltInFunctionLibrary();
            _system = new SystemFunctionLibrary();
            _user = new FunctionLibrary();
            _nameMap = new Dictionary<string, BT>();
            FunctionLibrary._root = this;
            EvaluatorBuildContext._root = this;

            DefineVelnonexTypes();
        }
        
        //以下、評価時に各評価器が取得する関数群

        /// <summary>
        /// システム実装のシステム関数ライブラリを取得します。
        /// </summary>
        public SystemFunctionLibrary SystemF {
            get {
                return _system;
            }
        }

        /// <summary>
        /// システム実装のビルトイン関数ライブラリを取得します。
        /// </summary>
        public BuiltInFunctionLibrary BuiltIn {
            get {
                return _builtIn;
            }
        }

        /// <summary>
        /// ユーザ関数ライブラリを取得します。
        /// </summary>
        public FunctionLibrary User {
            get {
                return _user;
            }
        }

        /// <summary>
        /// User functions are tried first, so a user match with the same name and target hides a
        /// built-in one. When neither library finds the name, a ScriptException names the function,
        /// prefixed with the target's type name if target is not null.
        /// </summary>
        public NamedValueCollection Resolve(string name, BT target) {
            NamedValueCollection c = _user.Resolve(name, target);
            if (c == null) c = _builtIn.Resolve(name, target);

            if (c != null) return c;

            string prefix = target == null ? "" : target.Name + "で ";
            throw new ScriptException(string.Format("{0}関数 {1} が見つかりません。", prefix, name));
        }

        /// <summary>
        /// Looks only in the system library, with no fallback to the other libraries.
        /// </summary>
        public IBSystemFunction ResolveSystem(string name, BT target) {
            return _system.Resolve(name, target);
        }

        /// <summary>
        /// Looks only at registered names and returns null when the name is absent.
        /// </summary>
        public BT FindTypeFromName(string name) {
            BT result = null;
            if (_nameMap.TryGetValue(name, out result)) return result;

            return null;
        }

        /// <summary>
        /// Checks primitive types by name first and then the registered types; an unknown name
        /// throws ScriptException instead of returning null.
        /// </summary>
        public BT ResolveType(string name) {
            foreach (BT t in BT.PrimitiveTypes)
                if (t.Name == name) return t; //プリミティブ型は登録しない

            BT result = FindTypeFromName(name);
            if (result == null) throw new ScriptException(string.Format("{0} は型名として認識できません。", name));
            return result;
        }

        /// <summary>
        /// Recurses through the description. A lambda becomes a BFunctionT with a null target,
        /// built from its converted arguments and return type. An array converts its element and
        /// then applies ArrayType. Anything else is resolved by name.
        /// </summary>
        public BT TypeDescToBT(TypeDesc t) {
            if (t is LambdaTypeDesc) {
                List<BT> args = new List<BT>();
                LambdaTypeDesc ltd = t as LambdaTypeDesc;
                for (int i = 0; i < ltd.ArgCount; i++)
                    args.Add(TypeDescToBT(ltd.ArgAt(i)));

                return new BFunctionT(null, args.ToArray(), TypeDescToBT(ltd.RetType));
            } else if (t is ArrayTypeDesc) {
                return TypeDescToBT(((ArrayTypeDesc)t).Element).ArrayType();

            } else return ResolveType(((NamedTypeDesc)t).Name);
        }

        /// <summary>
        /// The target is null when targetType is null; parameter types are converted in order, then
        /// the return type.
        /// </summary>
        public BFunctionT ParameterToFunctionType(TypeDesc targetType, ParameterListDefinition parameters, TypeDesc returnType) {
            BT target = targetType == null ? null : TypeDescToBT(targetType);

            List<BT> args = new List<BT>();
            for (int i = 0; i < parameters.Count; i++)
                args.Add(TypeDescToBT(parameters.TypeDescAt(i)));

            return new BFunctionT(target, args.ToArray(), TypeDescToBT(returnType));
        }

        //Velnonex「だけ」の型情報はここで登録します。
        private void DefineVelnonexTypes() {
            //プリミティブ型以外の型の登録.

            RegisterType(TickDataType.instance);
            RegisterType(TimeAndSalesType.instance);
            RegisterType(CandleType.instance);
            RegisterType(QuoteType.instance);
            RegisterType(StockType.instance);
            RegisterType(IntraDayTradeType.instance);
            RegisterType(LightIntraDayTradeType.instance);
        }

        /// <summary>
        /// 型を登録します。
        /// </summary>
        /// <param name="t">登録する型</param>
        private void RegisterType(BT t) {
            // Assignment through the indexer, so registering a name again replaces the earlier
            // type instead of throwing.
            _nameMap[t.Name] = t;
            ((IBObjectT)t).RegisterFunctionsTo(_builtIn, _system);
        }

        /// <summary>
        /// Adds the type to the name map only, unlike RegisterType, which also registers functions;
        /// a repeated name replaces the earlier entry.
        /// </summary>
        public void RegisterExternalType(BT t) {
            _nameMap[t.Name] = t;
        }
    }
}
