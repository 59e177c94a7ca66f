/*
 * Keeps a name-keyed table of built-in script functions and resolves names to them. Each function
 * works in two phases. CreateArgEvaluators runs at build time: it checks the context type (the
 * receiver's type) and the argument count, builds the argument evaluators and fixes the return
 * type. Execute runs later with the receiver in context.ContextValue, writes into a result value
 * supplied by the caller, and returns OK, or Nil when there is no answer. Array functions switch
 * the context type or value to an element for a while and then put it back.
 */
using System;
using System.Collections.Generic;
using Velnonex.Evaluators;
using Velnonex.Script;
using Velnonex.Drawing;
using Drawing = System.Drawing;
using Velnonex.Chart;

namespace Velnonex.Values
{
	public class SystemFunctionLibrary
	{
		/// <summary>
		/// Keys are compared case-sensitively.
		/// </summary>
		Dictionary<string,IBSystemFunction> _functions;

		public SystemFunctionLibrary(){
			_functions=new Dictionary<string,IBSystemFunction>();
			DefineBuiltInFunctions();
		}
		void DefineBuiltInFunctions(){
			_functions.Add("length",new LengthFunction());
			_functions.Add("empty",new EmptyFunction());
			_functions.Add("count",new CountFunction());
			_functions.Add("all",new AllFunction());
			_functions.Add("any",new AnyFunction());
			_functions.Add("map",new MapFunction());
			_functions.Add("car",new CarFunction());
			_functions.Add("cdr",new CdrFunction());
			_functions.Add("nilProof",new NilProofFunction());
			_functions.Add("now",new CurrentTimeFunction());
			_functions.Add("today",new CurrentDateFunction());
			_functions.Add("stock",new CurrentStockFunction());
		}
		/// <summary>
		/// Dictionary.Add throws ArgumentException on a repeated name, so a built-in such as map
		/// cannot be replaced through this method.
		/// </summary>
		public void Register(string name,IBSystemFunction function)
		{
			_functions.Add(name,function);
		}
		/// <summary>
		/// Returns null for an unknown name; targetType plays no part in the lookup.
		/// </summary>
		public IBSystemFunction Resolve(string name,BT targetType)
		{
			IBSystemFunction f=null;
			_functions.TryGetValue(name,out f);
			return f;
		}
		class LengthFunction : IBSystemFunction
		{
			public BSystemFunctionArg CreateArgEvaluators(EvaluatorBuilder builder,InvokeExpression expr){
				EvaluatorBuildContext con=builder.Context;
				BT t=con.ContextType;
				// Valid only on an array receiver with no arguments; anything else fails at build
				// time with ScriptException.
				if(t!=null && t.AsArray()!=null && expr.ArgCount==0){
					return new BSystemFunctionArg(BT.Int,new Evaluator[]{});
				}
				throw new ScriptException("Arg Type error in length()");
			}
			public ExecResult Execute(EvalContext context,Evaluator[] evaluators,BV result)
			{
				// The result passed in has the declared return type, here BInt, and is filled in
				// place.
				BArray ary=context.ContextValue.AsArray();
				((BInt)result).Value=ary.Count;
				return ExecResult.OK;
			}
		}
		class EmptyFunction : IBSystemFunction
		{
			public BSystemFunctionArg CreateArgEvaluators(EvaluatorBuilder builder,InvokeExpression expr){
				EvaluatorBuildContext con=builder.Context;
				BT t=con.ContextType;
				// Same check as length, but the return type is Bool.
				if(t!=null && t.AsArray()!=null && expr.ArgCount==0){
					return new BSystemFunctionArg(BT.Bool,new Evaluator[]{});
				}
				throw new ScriptException("Arg Type error in length()");
			}
			public ExecResult Execute(EvalContext context,Evaluator[] evaluators,BV result)
			{
				BArray ary=context.ContextValue.AsArray();
				((BBoolean)result).Value= ary.Count==0;
				return ExecResult.OK;
			}
		}
		/// <summary>
		/// Base for count, all and any. The single argument is either a Bool expression read for
		/// each element (short style) or a function from element to Bool (function style).
		/// </summary>
		abstract class BoolIterationFunction : IBSystemFunction
		{
			public abstract BT ReturnType();
			public BSystemFunctionArg CreateArgEvaluators(EvaluatorBuilder builder,InvokeExpression expr)
			{
				EvaluatorBuildContext con=builder.Context;
				BT t=con.ContextType;
				BArrayT arytype=null;
				if(t!=null && t.AsArray()!=null && expr.ArgCount==1){
					arytype=t.AsArray();

					// The argument is compiled with the element type as the context type, so a
					// bare expression refers to the element. The saved type is restored afterwards
					// for the rest of the build.
					BT save=con.ContextType;
					con.ContextType=arytype.ElementType;
					Evaluator arg=expr[0].Apply<Evaluator>(builder);
					con.ContextType=save;

					BFunctionT ft=new BFunctionT(null,new BT[]{arytype.ElementType},BT.Bool);
					if(arg.BT.IsConvertibleTo(BT.Bool) ||
						arg.BT.IsConvertibleTo(ft)){
						return new BSystemFunctionArg(ReturnType(),
						             new Evaluator[]{arg});
					}
				}
				throw new ScriptException("Arg Type error in array iteration");
			}
			public ExecResult Execute(EvalContext context,Evaluator[] evaluators,BV result)
			{
				BV saveValue=context.ContextValue;
				Evaluator arg=evaluators[0];
				ExecResult ret;
				// Repeats the build-time choice: a Bool-convertible argument means short style,
				// and anything else is evaluated as the function.
				if(arg.BT.IsConvertibleTo(BT.Bool)){
					ret=InternalExecuteShortStyle(saveValue.AsArray(),context,arg,result);
				}else{
					BFunction f=(BFunction)arg.Eval(context);
					ret=InternalExecuteFunctionStyle(saveValue.AsArray(),context,f,result);
				}
				// Short style overwrites ContextValue for each element, so the receiver is put
				// back even when the result is Nil.
				context.ContextValue=saveValue;
				return ret;
			}
			public abstract ExecResult InternalExecuteShortStyle(BArray array,EvalContext context,Evaluator evaluator,BV Result);
			public abstract ExecResult InternalExecuteFunctionStyle(BArray array,EvalContext context,BFunction function,BV Result);
		}
		class CountFunction : BoolIterationFunction
		{
			public override BT ReturnType(){return BT.Int;}
			public override ExecResult InternalExecuteShortStyle(BArray array,EvalContext context,Evaluator evaluator,BV result)
			{
				int n=array.Count;
				// For [3,8,5] with the predicate "greater than 4", assume ends at 2.
				int assume=0;
				for(int i=0;i<n;++i){
					context.ContextValue=array[i];
					BBoolean sub=(BBoolean)evaluator.Eval(context);
					// A nil result for any element makes the whole count Nil.
					if(sub.IsNil)
						return ExecResult.Nil;
					if(sub.Value)
						++assume;
				}
				((BInt)result).Value=assume;
				return ExecResult.OK;
			}
			public override ExecResult InternalExecuteFunctionStyle(BArray array,EvalContext context,BFunction function,BV result)
			{
				int n=array.Count;
				int assume=0;
				// One BBoolean and one single-slot argument array are reused for every call; the
				// function writes its answer into temp.
				BBoolean temp=new BBoolean(false);
				BV[] vs=new BV[1];
				for(int i=0;i<n;++i){
					vs[0]=array[i];
					ExecResult r=function.Execute(null,context,vs,temp);
					if(r==ExecResult.Nil)
						return ExecResult.Nil;
					if(temp.Value)
						++assume;
				}
				((BInt)result).Value=assume;
				return ExecResult.OK;
			}
		}
		class AllFunction : BoolIterationFunction
		{
			public override BT ReturnType(){return BT.Bool;}
			public override ExecResult InternalExecuteShortStyle(BArray array,EvalContext context,Evaluator evaluator,BV result)
			{
				int n=array.Count;
				for(int i=0;i<n;++i){
					context.ContextValue=array[i];
					BBoolean sub=(BBoolean)evaluator.Eval(context);
					if(sub.IsNil)
						return ExecResult.Nil;
					// Stops at the first false; an empty array yields true.
					if(!sub.Value){
						((BBoolean)result).Value=false;
						return ExecResult.OK;
					}
				}
				((BBoolean)result).Value=true;
				return ExecResult.OK;
			}
			public override ExecResult InternalExecuteFunctionStyle(BArray array,EvalContext context,BFunction function,BV result)
			{
				int n=array.Count;
				BBoolean temp=new BBoolean(false);
				BV[] vs=new BV[1];
				for(int i=0;i<n;++i){
					vs[0]=array[i];
					ExecResult r=function.Execute(null,context,vs,temp);
					if(r==ExecResult.Nil)
						return ExecResult.Nil;
					if(!temp.Value){
						((BBoolean)result).Value=false;
						return ExecResult.OK;
					}
				}
				((BBoolean)result).Value=true;
				return ExecResult.OK;
			}
		}
		class AnyFunction : BoolIterationFunction
		{
			public override BT ReturnType(){return BT.Bool;}
			public override ExecResult InternalExecuteShortStyle(BArray array,EvalContext context,Evaluator evaluator,BV result)
			{
				int n=array.Count;
				for(int i=0;i<n;++i){
					context.ContextValue=array[i];
					BBoolean sub=(BBoolean)evaluator.Eval(context);
					if(sub.IsNil)
						return ExecResult.Nil;
					// Stops at the first true; an empty array yields false.
					if(sub.Value){
						((BBoolean)result).Value=true;
						return ExecResult.OK;
					}
				}
				((BBoolean)result).Value=false;
				return ExecResult.OK;
			}
			public override ExecResult InternalExecuteFunctionStyle(BArray array,EvalContext context,BFunction function,BV result)
			{
				int n=array.Count;
				BBoolean temp=new BBoolean(false);
				BV[] vs=new BV[1];
				for(int i=0;i<n;++i){
					vs[0]=array[i];
					ExecResult r=function.Execute(null,context,vs,temp);
					if(r==ExecResult.Nil)
						return ExecResult.Nil;
					if(temp.Value){
						((BBoolean)result).Value=true;
						return ExecResult.OK;
					}
				}
				((BBoolean)result).Value=false;
				return ExecResult.OK;
			}
		}

		class MapFunction : IBSystemFunction
		{
			/// <summary>
			/// If the argument is a function taking one element, the result type is an array of its
			/// return type; a function with any other signature is rejected. Any other argument
			/// gives an array of the argument's own type.
			/// </summary>
			public BSystemFunctionArg CreateArgEvaluators(EvaluatorBuilder builder,InvokeExpression expr){
				EvaluatorBuildContext con=builder.Context;
				BT t=con.ContextType;
				if(t!=null && t.AsArray()!=null && expr.ArgCount==1){
					BArrayT elemT=t.AsArray();
					BT save=con.ContextType;
					con.ContextType=elemT.ElementType;
					Evaluator arg=expr[0].Apply<Evaluator>(builder);
					con.ContextType=save;


					BFunctionT ft=arg.BT as BFunctionT;
					if(ft!=null){
						if(ft.IsMatchArgs(null,new BT[]{elemT.ElementType})){
							return new BSystemFunctionArg(
								ft.ReturnType.ArrayType(),
								new Evaluator[]{arg});
						}else{
							throw new ScriptException("Arg Type error in array iteration");
						}	
					}else{
						return new BSystemFunctionArg(
							arg.BT.ArrayType(),
							new Evaluator[]{arg});
					}
				}
				throw new ScriptException("Arg Type error in array iteration");
			}
			public ExecResult Execute(EvalContext context,Evaluator[] evaluators,BV result)
			{
				BArray array=context.ContextValue.AsArray();
				BRegularArray retAry=(BRegularArray)result;
				int n=array.Count;
				// Both branches index retAry from 0 to n-1, so it is extended to n before any slot
				// is touched.
				retAry.Extend(n);
				Evaluator arg=evaluators[0];
				BFunctionT ft=arg.BT as BFunctionT;
				if(ft!=null){
					BFunction f=(BFunction)arg.Eval(context);
					BV[] vs=new BV[1];
					for(int i=0;i<n;++i){
						vs[0]=array[i];
						// The existing slot value serves as the output buffer for the call and is
						// then stored back with LetAt.
						BV rtmp=retAry[i];
						ExecResult r=f.Execute(null,context,vs,rtmp);
						if(r==ExecResult.Nil)
							return r;
						retAry.LetAt(i,rtmp);
					}
					return ExecResult.OK;
				}else{
					// Short style evaluates the argument with each element as ContextValue and
					// stores the value with SetAt; a nil element result ends the call with Nil.
					for(int i=0;i<n;++i){
						context.ContextValue=array[i];
						BV sub=arg.Eval(context);
						if(sub.IsNil)
							return ExecResult.Nil;
						retAry.SetAt(i,sub);
					}
				}
				// Puts the receiver back as the context value after the short-style loop.
				context.ContextValue=array;
				return ExecResult.OK;
			}
		}
		/// <summary>
		/// The result type is the element type. Execute yields the element at index Count-1, so
		/// [4,7,9] gives 9, and an empty array gives Nil.
		/// </summary>
		class CarFunction : IBSystemFunction
		{
			public BSystemFunctionArg CreateArgEvaluators(EvaluatorBuilder builder,InvokeExpression expr){
				EvaluatorBuildContext con=builder.Context;
				BT t=con.ContextType;
				if(t!=null && t.AsArray()!=null && expr.ArgCount==0){
					BArrayT elemT=t.AsArray();
					return new BSystemFunctionArg(elemT.ElementType,new Evaluator[0]);
				}else{
					throw new ScriptException("Arg Type error in array iteration");
				}
			}
			public ExecResult Execute(EvalContext context,Evaluator[] evaluators,BV result)
			{
				BArray array=context.ContextValue.AsArray();
				if(array.Count==0){
					return ExecResult.Nil;
				}else{
					result.Let(array[array.Count-1]);
					return ExecResult.OK;
				}
			}
		}
		/// <summary>
		/// Copies every element except the last into a result of the receiver's array type. [4,7,9]
		/// gives [4,7], a single element gives an empty array, and an empty array gives Nil.
		/// </summary>
		class CdrFunction : IBSystemFunction
		{
			public BSystemFunctionArg CreateArgEvaluators(EvaluatorBuilder builder,InvokeExpression expr){
				EvaluatorBuildContext con=builder.Context;
				BT t=con.ContextType;
				if(t!=null && t.AsArray()!=null && expr.ArgCount==0){
					BArrayT cur=t.AsArray();
					return new BSystemFunctionArg(cur,new Evaluator[0]);
				}else{
					throw new ScriptException("Arg Type error in array iteration");
				}
			}
			public ExecResult Execute(EvalContext context,Evaluator[] evaluators,BV result)
			{
				BArray array=context.ContextValue.AsArray();
				if(array.Count==0){
					return ExecResult.Nil;
				}else{
					BRegularArray ret=result as BRegularArray;
					ret.Extend(array.Count-1);
					for(int i=0;i<array.Count-1;i++){
						ret.SetAt(i,array[i]);
					}
					return ExecResult.OK;
				}
			}
		}
		class NilProofFunction : IBSystemFunction
		{
			public BSystemFunctionArg CreateArgEvaluators(EvaluatorBuilder builder,InvokeExpression expr){
				if(expr.ArgCount==2){
					Evaluator arg1=expr[0].Apply<Evaluator>(builder);
					Evaluator arg2=expr[1].Apply<Evaluator>(builder);
					// Both arguments must have the same BT by this != test, and that shared type
					// becomes the return type.
					if(arg1.BT!=arg2.BT)
						throw new ScriptException("nilProof type mismatch error");
					return new BSystemFunctionArg(arg1.BT,new Evaluator[]{arg1,arg2});
				}
				throw new ScriptException("nilProof arg count error");
			}
			public ExecResult Execute(EvalContext context,Evaluator[] evaluators,BV result)
			{
				BV val=evaluators[0].Eval(context);
				// The fallback is evaluated only when the first value is nil; if both are nil the
				// result is Nil.
				if(val.IsNil){
					val=evaluators[1].Eval(context);
					if(val.IsNil){
						return ExecResult.Nil;
					}
				}
				result.Let(val);
				return ExecResult.OK;
			}
		}


		/// <summary>
		/// Base for zero-argument functions that read a value from the EvalContext. Subclasses must
		/// set _name and _retType in their constructors, because the argument check message and the
		/// declared return type come from them.
		/// </summary>
		abstract class ContextObtainingFunction : IBSystemFunction
		{
			protected string _name;
			protected BT _retType;
			public abstract ExecResult Execute(EvalContext context,Evaluator[] evaluators,BV result);

			public BSystemFunctionArg CreateArgEvaluators(EvaluatorBuilder builder,InvokeExpression expr)
			{
				if(expr.ArgCount!=0)
					throw new ScriptException(String.Format("{0}には引数は不要です",_name));
				return new BSystemFunctionArg(_retType,new Evaluator[0]);
			}
		}

		class CurrentTimeFunction : ContextObtainingFunction
		{
			public CurrentTimeFunction()
			{
				_name="now";
				_retType=BT.Time;
			}
			public override ExecResult Execute(EvalContext context,Evaluator[] evaluators,BV result)
			{
				// Nil when the context holds no current time; otherwise the time is copied in its
				// int form.
				if(context.CurrentTime==null)
					return ExecResult.Nil;
				((BTime)result).LetInt(context.CurrentTime.AsInt());
				return ExecResult.OK;
			}
		}
		class CurrentDateFunction : ContextObtainingFunction
		{
			public CurrentDateFunction()
			{
				_name="today";
				_retType=BT.Date;
			}
			public override ExecResult Execute(EvalContext context,Evaluator[] evaluators,BV result)
			{
				// Same pattern as now, for the current date.
				if(context.CurrentDate==null)
					return ExecResult.Nil;
				((BDate)result).LetInt(context.CurrentDate.AsInt());
				return ExecResult.OK;
			}
		}
		class CurrentStockFunction : ContextObtainingFunction
		{
			public CurrentStockFunction()
			{
				_name="stock";
				_retType=StockType.instance;
			}
			public override ExecResult Execute(EvalContext context,Evaluator[] evaluators,BV result)
			{
				// Copies the context's Stock into the StockRef result, or returns Nil when the
				// context has no current stock.
				if(context.CurrentStock==null)
					return ExecResult.Nil;
				((StockRef)result).Stock=context.CurrentStock.Stock;
				return ExecResult.OK;
			}
		}
	}
}
