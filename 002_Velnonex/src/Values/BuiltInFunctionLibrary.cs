/*
 * Registers the language's built-in functions with the inherited function table and implements
 * them as static handlers that share one signature: each reads its input from the target or from
 * args, writes into a result object the caller supplies, and returns an ExecResult. Several names
 * are registered more than once with different target and argument shapes, so one name such as
 * "avg" works both as a method on an array and as a global call. Array aggregates fold values
 * through IArrayOp or DArrayOp with a small accumulator delegate, and most of them return Nil for
 * an empty array instead of writing a result.
 */
using System;
using System.Collections.Generic;

namespace Velnonex.Values {
  /// <summary>
  /// Every function is defined once, in the constructor, so each new instance carries the full
  /// built-in set.
  /// </summary>
  public class BuiltInFunctionLibrary : FunctionLibrary {
    public BuiltInFunctionLibrary() {
      DefineDefaultFunctions();
    }

    /// <summary>
    /// Argument type list for the two-double overloads of min and max, shared by both
    /// registrations.
    /// </summary>
    static readonly BT[] twod = new BT[] {BT.Double, BT.Double};

    /// <summary>
    /// Each name gets a method form (array target, no args) and a global form (no target, one array
    /// arg); the int-array variants of sum, min and max return Int, while avg and sdev always
    /// return Double.
    /// </summary>
    void DefineDefaultFunctions() {
      DefineFunction(new HardCodedFunction("avg", intArrayTarget, BT.Double, noArg, IAAverage));
      DefineFunction(new HardCodedFunction("avg", doubleArrayTarget, BT.Double, noArg, DAAverage));
      // Both global avg overloads share GLAverage, which picks the int or double path at run time
      // instead of having a separate handler per element type.
      DefineFunction(new HardCodedFunction("avg", noTarget, BT.Double, oneIntArrayArg, GLAverage));
      DefineFunction(new HardCodedFunction("avg", noTarget, BT.Double, oneDoubleArrayArg, GLAverage));

      DefineFunction(new HardCodedFunction("sdev", intArrayTarget, BT.Double, noArg, IAStandardDeviation));
      DefineFunction(new HardCodedFunction("sdev", doubleArrayTarget, BT.Double, noArg, DAStandardDeviation));
      DefineFunction(new HardCodedFunction("sdev", noTarget, BT.Double, oneIntArrayArg, GLStandardDeviation));
      DefineFunction(new HardCodedFunction("sdev", noTarget, BT.Double, oneDoubleArrayArg, GLStandardDeviation));

      DefineFunction(new HardCodedFunction("sum", intArrayTarget, BT.Int, noArg, IASum));
      DefineFunction(new HardCodedFunction("sum", doubleArrayTarget, BT.Double, noArg, DASum));
      DefineFunction(new HardCodedFunction("sum", noTarget, BT.Int, oneIntArrayArg, GLISum));
      DefineFunction(new HardCodedFunction("sum", noTarget, BT.Double, oneDoubleArrayArg, GLDSum));

      DefineFunction(new HardCodedFunction("min", intArrayTarget, BT.Int, noArg, IAMin));
      DefineFunction(new HardCodedFunction("min", doubleArrayTarget, BT.Double, noArg, DAMin));
      DefineFunction(new HardCodedFunction("min", noTarget, BT.Int, oneIntArrayArg, GLIMin));
      DefineFunction(new HardCodedFunction("min", noTarget, BT.Double, oneDoubleArrayArg, GLDMin));
      // A third min overload compares two scalar doubles rather than folding an array.
      DefineFunction(new HardCodedFunction("min", noTarget, BT.Double, twod, TwoDMin));

      DefineFunction(new HardCodedFunction("max", intArrayTarget, BT.Int, noArg, IAMax));
      DefineFunction(new HardCodedFunction("max", doubleArrayTarget, BT.Double, noArg, DAMax));
      DefineFunction(new HardCodedFunction("max", noTarget, BT.Int, oneIntArrayArg, GLIMax));
      DefineFunction(new HardCodedFunction("max", noTarget, BT.Double, oneDoubleArrayArg, GLDMax));
      DefineFunction(new HardCodedFunction("max", noTarget, BT.Double, twod, TwoDMax));

      // The one-arg and two-arg registrations share a handler, which tells them apart by
      // args.Length.
      DefineFunction(new HardCodedFunction("series", noTarget, BT.Int.ArrayType(), oneIntArg, IntSeries));
      DefineFunction(new HardCodedFunction("series", noTarget, BT.Int.ArrayType(), twoIntArgs, IntSeries));
      DefineFunction(new HardCodedFunction("rseries", noTarget, BT.Int.ArrayType(), oneIntArg, IntRSeries));
      DefineFunction(new HardCodedFunction("rseries", noTarget, BT.Int.ArrayType(), twoIntArgs, IntRSeries));
      DefineFunction(new HardCodedFunction("rci", noTarget, BT.Double, oneDoubleArrayArg, RCI));

      DefineFunction(new HardCodedFunction("sqrt", noTarget, BT.Double, oneDoubleArg, Sqrt));
      DefineFunction(new HardCodedFunction("pow", noTarget, BT.Double, twoDoubleArgs, Pow));
      DefineFunction(new HardCodedFunction("log", noTarget, BT.Double, oneDoubleArg, Log));
      DefineFunction(new HardCodedFunction("abs", noTarget, BT.Int, oneIntArg, IAbs));
      DefineFunction(new HardCodedFunction("abs", noTarget, BT.Double, oneDoubleArg, DAbs));
      // round, floor and ceiling take a double but are registered with an Int result, so their
      // handlers cast the rounded double to int.
      DefineFunction(new HardCodedFunction("round", noTarget, BT.Int, oneDoubleArg, DRound));
      DefineFunction(new HardCodedFunction("floor", noTarget, BT.Int, oneDoubleArg, DFloor));
      DefineFunction(new HardCodedFunction("ceiling", noTarget, BT.Int, oneDoubleArg, DCeiling));
      DefineFunction(new HardCodedFunction("to_d", noTarget, BT.Double, oneIntArg, ToD));

      // Registered with a Double result type, but its handler never writes the result and only
      // signals Nil.
      DefineFunction(new HardCodedFunction("nil", noTarget, BT.Double, noArg, RetNil));
    }

    /// <summary>
    /// Writes the element count of the target array into an Int result.
    /// </summary>
    static ExecResult ArrayLength(BV target, EvalContext extra, BV[] args, BV result) {
      BArray a = target.AsArray();
      ((BInt)result).Value = a.Count;
      return ExecResult.OK;
    }
    /// <summary>
    /// Non-negative input gives a normal root; per Math.Sqrt, a negative input gives NaN rather
    /// than an error.
    /// </summary>
    static ExecResult Sqrt(BV target, EvalContext extra, BV[] args, BV result) {
      BDouble arg = (BDouble)args[0];
      ((BDouble)result).Value = Math.Sqrt(arg.Value);
      return ExecResult.OK;
    }
    static ExecResult Pow(BV target, EvalContext extra, BV[] args, BV result) {
      BDouble arg1 = (BDouble)args[0];
      BDouble arg2 = (BDouble)args[1];
      ((BDouble)result).Value = Math.Pow(arg1.Value, arg2.Value);
      return ExecResult.OK;
    }
    /// <summary>
    /// Natural logarithm; per Math.Log, 0 gives negative infinity and a negative input gives NaN.
    /// </summary>
    static ExecResult Log(BV target, EvalContext extra, BV[] args, BV result) {
      BDouble arg = (BDouble)args[0];
      ((BDouble)result).Value = Math.Log(arg.Value);
      return ExecResult.OK;
    }
    static ExecResult DAbs(BV target, EvalContext extra, BV[] args, BV result) {
      BDouble arg = (BDouble)args[0];
      ((BDouble)result).Value = Math.Abs(arg.Value);
      return ExecResult.OK;
    }
    /// <summary>
    /// Math.Abs on Int32.MinValue throws OverflowException, because the positive value does not fit
    /// in an int.
    /// </summary>
    static ExecResult IAbs(BV target, EvalContext extra, BV[] args, BV result) {
      BInt arg = (BInt)args[0];
      ((BInt)result).Value = Math.Abs(arg.Value);
      return ExecResult.OK;
    }
    /// <summary>
    /// Math.Round with no mode rounds halves to the nearest even value, so 2.5 gives 2 and 3.5
    /// gives 4.
    /// </summary>
    static ExecResult DRound(BV target, EvalContext extra, BV[] args, BV result) {
      BDouble arg = (BDouble)args[0];
      ((BInt)result).Value = (int)(Math.Round(arg.Value));
      return ExecResult.OK;
    }
    static ExecResult DFloor(BV target, EvalContext extra, BV[] args, BV result) {
      BDouble arg = (BDouble)args[0];
      ((BInt)result).Value = (int)(Math.Floor(arg.Value));
      return ExecResult.OK;
    }
    static ExecResult DCeiling(BV target, EvalContext extra, BV[] args, BV result) {
      BDouble arg = (BDouble)args[0];
      ((BInt)result).Value = (int)(Math.Ceiling(arg.Value));
      return ExecResult.OK;
    }
    /// <summary>
    /// The int-to-double assignment is an implicit widening conversion, so no cast is needed.
    /// </summary>
    static ExecResult ToD(BV target, EvalContext extra, BV[] args, BV result) {
      BInt arg = (BInt)args[0];
      ((BDouble)result).Value = arg.Value;
      return ExecResult.OK;
    }
    
    /// <summary>
    /// The empty check runs first, so the Int32.MaxValue seed can never come back as a result; for
    /// [4, 1, 7] the fold gives 1.
    /// </summary>
    static ExecResult IAMin(BV target, EvalContext extra, BV[] args, BV result) {
      BArray array = target.AsArray();
      if (array.Count == 0)
	return ExecResult.Nil;
      IArrayOp(target.AsArray(), Int32.MaxValue, imin, (BInt)result);
      return ExecResult.OK;
    }
    static ExecResult DAMin(BV target, EvalContext extra, BV[] args, BV result) {
      BArray array = target.AsArray();
      if (array.Count == 0)
	return ExecResult.Nil;
      DArrayOp(target.AsArray(), Double.MaxValue, dmin, (BDouble)result);
      return ExecResult.OK;
    }
    static ExecResult GLIMin(BV target, EvalContext extra, BV[] args, BV result) {
      BArray array = args[0].AsArray();
      if (array.Count == 0)
	return ExecResult.Nil;
      IArrayOp(array, Int32.MaxValue, imin, (BInt)result);
      return ExecResult.OK;
    }
    static ExecResult GLDMin(BV target, EvalContext extra, BV[] args, BV result) {
      BArray array = args[0].AsArray();
      if (array.Count == 0)
	return ExecResult.Nil;
      DArrayOp(array, Double.MaxValue, dmin, (BDouble)result);
      return ExecResult.OK;
    }
    /// <summary>
    /// Seeded with Int32.MinValue so the first element always replaces the seed; for [4, 1, 7] the
    /// fold gives 7.
    /// </summary>
    static ExecResult IAMax(BV target, EvalContext extra, BV[] args, BV result) {
      BArray array = target.AsArray();
      if (array.Count == 0)
	return ExecResult.Nil;
      IArrayOp(target.AsArray(), Int32.MinValue, imax, (BInt)result);
      return ExecResult.OK;
    }
    static ExecResult DAMax(BV target, EvalContext extra, BV[] args, BV result) {
      BArray array = target.AsArray();
      if (array.Count == 0)
	return ExecResult.Nil;
      // Double.MinValue is the most negative finite double, not the smallest positive one, so
      // all-negative arrays still fold correctly.
      DArrayOp(target.AsArray(), Double.MinValue, dmax, (BDouble)result);
      return ExecResult.OK;
    }
    static ExecResult GLIMax(BV target, EvalContext extra, BV[] args, BV result) {
      BArray array = args[0].AsArray();
      if (array.Count == 0)
	return ExecResult.Nil;
      IArrayOp(array, Int32.MinValue, imax, (BInt)result);
      return ExecResult.OK;
    }
    static ExecResult GLDMax(BV target, EvalContext extra, BV[] args, BV result) {
      BArray array = args[0].AsArray();
      if (array.Count == 0)
	return ExecResult.Nil;
      DArrayOp(array, Double.MinValue, dmax, (BDouble)result);
      return ExecResult.OK;
    }
    /// <summary>
    /// Both args are cast to BDouble, which matches the twod argument list this handler is
    /// registered with.
    /// </summary>
    static ExecResult TwoDMax(BV target, EvalContext extra, BV[] args, BV result) {
      BV x = args[0];
      BV y = args[1];
      ((BDouble)result).Value = Math.Max(((BDouble)x).Value, ((BDouble)y).Value);
      return ExecResult.OK;
    }
    static ExecResult TwoDMin(BV target, EvalContext extra, BV[] args, BV result) {
      BV x = args[0];
      BV y = args[1];
      ((BDouble)result).Value = Math.Min(((BDouble)x).Value, ((BDouble)y).Value);
      return ExecResult.OK;
    }
    /// <summary>
    /// Sum of an empty array gives Nil rather than 0, so callers must handle Nil.
    /// </summary>
    static ExecResult IASum(BV target, EvalContext extra, BV[] args, BV result) {
      BArray array = target.AsArray();
      if (array.Count == 0)
	return ExecResult.Nil;
      IArrayOp(target.AsArray(), 0, isum, (BInt)result);
      return ExecResult.OK;
    }
    static ExecResult DASum(BV target, EvalContext extra, BV[] args, BV result) {
      BArray array = target.AsArray();
      if (array.Count == 0)
	return ExecResult.Nil;
      DArrayOp(target.AsArray(), 0.0, dsum, (BDouble)result);
      return ExecResult.OK;
    }
    static ExecResult GLISum(BV target, EvalContext extra, BV[] args, BV result) {
      BArray array = args[0].AsArray();
      if (array.Count == 0)
	return ExecResult.Nil;
      IArrayOp(array, 0, isum, (BInt)result);
      return ExecResult.OK;
    }
    static ExecResult GLDSum(BV target, EvalContext extra, BV[] args, BV result) {
      BArray array = args[0].AsArray();
      if (array.Count == 0)
	return ExecResult.Nil;
      DArrayOp(array, 0.0, dsum, (BDouble)result);
      return ExecResult.OK;
    }

    /// <summary>
    /// The result slot is a BDouble but IArrayOp needs a BInt to write into, so the sum goes into a
    /// scratch BInt first; for [1, 2, 4] it gives 7 / 3.0 ≈ 2.333.
    /// </summary>
    static ExecResult IAAverage(BV target, EvalContext extra, BV[] args, BV result) {
      BArray array = target.AsArray();
      if (array.Count == 0)
	return ExecResult.Nil;
      BInt dummy = new BInt(0);
      IArrayOp(array, 0, isum, dummy);
      ((BDouble)result).Value = (double)(dummy.Value) / (double)(array.Count);
      return ExecResult.OK;
    }
    static ExecResult DAAverage(BV target, EvalContext extra, BV[] args, BV result) {
      BArray array = target.AsArray();
      if (array.Count == 0)
	return ExecResult.Nil;
      // The result object serves as the accumulator: it first holds the sum and is then
      // overwritten with the sum divided by Count.
      DArrayOp(target.AsArray(), 0.0, dsum, (BDouble)result);
      ((BDouble)result).Value = ((BDouble)result).Value / array.Count;
      return ExecResult.OK;
    }
    /// <summary>
    /// Passes the array as the target with null args, which works because the array-target handlers
    /// read only target.
    /// </summary>
    static ExecResult GLAverage(BV target, EvalContext extra, BV[] args, BV result) {
      BArray array = args[0].AsArray();
      if (IsIntArray(array))
	return IAAverage(array, extra, null, result);
      else
	return DAAverage(array, extra, null, result);
    }

    /// <summary>
    /// Two passes give the population standard deviation (divided by Count, not Count - 1): first
    /// the mean, then the sum of squared deviations. For [1, 2, 3] the mean is 2, the squares sum
    /// to 2, and sqrt(2 / 3) ≈ 0.816.
    /// </summary>
    static ExecResult IAStandardDeviation(BV target, EvalContext extra, BV[] args, BV result) {
      BArray array = target.AsArray();
      if (array.Count == 0)
	return ExecResult.Nil;
      BDouble dresult = (BDouble)result;
      BInt dummy = new BInt(0);
      IArrayOp(array, 0, isum, dummy);
      double ave = ((double)(dummy.Value)) / (double)(array.Count);
      // Uses the double overload of IArrayOp, which reads int elements but accumulates squared
      // deviations as double.
      IArrayOp(array, 0.0, new StandardDeviationMemory(ave).EachDouble(), dresult);
      dresult.Value = Math.Sqrt(dresult.Value / array.Count);
      return ExecResult.OK;
    }
    static ExecResult DAStandardDeviation(BV target, EvalContext extra, BV[] args, BV result) {
      BArray array = target.AsArray();
      if (array.Count == 0)
	return ExecResult.Nil;
      BDouble dresult = (BDouble)result;
      // dresult first holds the plain sum for the mean and is then reused by the second pass,
      // which starts from 0.0 again.
      DArrayOp(array, 0.0, dsum, dresult);
      double ave = dresult.Value / array.Count;
      DArrayOp(array, 0.0, new StandardDeviationMemory(ave).EachDouble(), dresult);
      dresult.Value = Math.Sqrt(dresult.Value / array.Count);
      return ExecResult.OK;
    }
    static ExecResult GLStandardDeviation(BV target, EvalContext extra, BV[] args, BV result) {
      BArray array = args[0].AsArray();
      if (IsIntArray(array))
	return IAStandardDeviation(array, extra, null, result);
      else
	return DAStandardDeviation(array, extra, null, result);
    }

    /// <summary>
    /// Fold step: value is the current element and context is the running accumulator; the return
    /// value becomes the next accumulator.
    /// </summary>
    delegate double EachDouble(double value, double context);
    delegate int EachInt(int value, int context);

    /// <summary>
    /// Captures the mean so the squared-deviation step fits the two-argument EachDouble delegate.
    /// </summary>
    class StandardDeviationMemory {
      public StandardDeviationMemory(double avg) {
	_avg = avg;
      }

      double _avg;
      public EachDouble EachDouble() {
	return new EachDouble(this.Collect);
      }
      /// <summary>
      /// Adds (value - mean) squared to the accumulator; with mean 2 and value 3 it adds 1.
      /// </summary>
      double Collect(double value, double context) {
	double a = value - _avg;
	return context + a * a;
      }
    }

    /// <summary>
    /// Takes the fast typed path when AsFastenIntArray returns non-null; otherwise it reads each
    /// slot as a BInt. The result is written once, after the loop.
    /// </summary>
    static void IArrayOp(BArray array, int initial_value, EachInt op, BInt result) {
      BFastenIntArray intArray = array.AsFastenIntArray();
      int value = initial_value;
      int count = array.Count;
      if (intArray != null) {
	for (int i = 0; i < count; i++) {
	  value = op(intArray.FastGet(i), value);
	}
      } else {
        for (int i = 0; i < count; i++) {
	  value = op(((BInt)array[i]).Value, value);
        }	
      }
      result.Value = value;
    }
    /// <summary>
    /// Int-element fold with a double accumulator; in the non-fast path nil slots are skipped and
    /// leave the accumulator unchanged.
    /// </summary>
    static void IArrayOp(BArray array, double initial_value, EachDouble op, BDouble result) {
      BFastenIntArray intArray = array.AsFastenIntArray();
      double value = initial_value;
      int count = array.Count;
      if (intArray != null) {
	for (int i = 0; i < count; i++) {
	  value = op(intArray.FastGet(i), value);
	}
      } else {
	for (int i = 0; i < count; i++) {
	  BV entry = array[i];
	  if (entry.IsNil)
	    continue;
	  value = op(((BInt)entry).Value, value);
	}
      }
      result.Value = value;
    }
    /// <summary>
    /// Same shape as the double IArrayOp, but it reads double elements through AsFastenDoubleArray
    /// or casts each slot to BDouble.
    /// </summary>
    static void DArrayOp(BArray array, double initial_value, EachDouble op, BDouble result) {
      BFastenDoubleArray doubleArray = array.AsFastenDoubleArray();
      double value = initial_value;
      int count = array.Count;
      if (doubleArray != null) {
	for (int i = 0; i < count; i++) {
	  value = op(doubleArray.FastGet(i), value);
	}
      } else {
	for (int i = 0; i < count; i++) {
	  BV entry = array[i];
	  if (entry.IsNil)
	    continue;
	  value = op(((BDouble)entry).Value, value);
	}
      }
      result.Value = value;
    }

    /// <summary>
    /// Shared fold steps; each takes the element and the running value, so the seed passed to the
    /// Op methods is the identity for that step.
    /// </summary>
    static readonly EachInt imin = (value, context) => Math.Min(value, context);
    static readonly EachDouble dmin = (value, context) => Math.Min(value, context);
    static readonly EachInt imax = (value, context) => Math.Max(value, context);
    static readonly EachDouble dmax = (value, context) => Math.Max(value, context);
    static readonly EachInt isum = (value, context) => value + context;
    static readonly EachDouble dsum = (value, context) => value + context;

    /// <summary>
    /// Pairs a value with its 1-based position in the input; rank is filled in after sorting.
    /// </summary>
    internal struct RCIEntry {
      public RCIEntry(double v, int i) {
	value = v;
	index = i;
	rank = 0.0;
      }

      public double value;
      public double rank;
      public int index;
    }

    /// <summary>
    /// A single element returns 1.0 directly because the formula's (size - 1) factor would make its
    /// denominator zero.
    /// </summary>
    static ExecResult RCI(BV target, EvalContext extra, BV[] args, BV result) {
      BArray array = args[0].AsArray();
      int size = array.Count;
      if (size == 0) {
	return ExecResult.Nil;
      }
      if (size == 1) {
	((BDouble)result).Value = 1.0;
	return ExecResult.OK;
      }
      ((BDouble)result).Value = RCIBody(array);
      return ExecResult.OK;
    }

    /// <summary>
    /// Spearman rank correlation between each value's rank and its position. For [3, 1, 3] the
    /// ranks are 1 and 2.5 for the tied 3s, d² sums to 1 + 2.25 + 0.25 = 3.5, and the result is 1 -
    /// 21/24 = 0.125.
    /// </summary>
    internal static double RCIBody(BArray array) {
      int size = array.Count;
      List<RCIEntry> rci_entries = new List<RCIEntry>();
      int i;
      for (i = 0; i < size; i++) {
	rci_entries.Add(new RCIEntry(((BDouble)array[i]).Value, i + 1));
      }
      // List.Sort is not stable, but each entry carries its own index, so the order among equal
      // values does not change the result.
      rci_entries.Sort((RCIEntry a, RCIEntry b)=> { return a.value.CompareTo(b.value); });
      i = 0;
      while (i < size) {
	double value = rci_entries[i].value;
	// Tied values must be adjacent after the sort; count is the size of the tie group that starts
	// at i.
	int count = GetRCICorrespondingEntryCount(rci_entries, value, i + 1) + 1;
	// Tied entries share the mean of ranks i+1 through i+count, which is i + 1 + (count - 1) / 2;
	// count*(count-1) is always even, so the integer /2 is exact before the double division.
	double r = i + 1 + count * (count - 1) / 2 / (double)count;
	for (int j = i; j < i + count; j++) {
	  RCIEntry entry = rci_entries[j];
	  entry.rank = r;
	  // RCIEntry is a struct, so the changed copy has to be stored back into the list.
	  rci_entries[j] = entry;
	}
	i += count;
      }
      double Sd = 0.0;
      for (i = 0; i < size; i++) {
	RCIEntry entry = rci_entries[i];
        double d = entry.rank - entry.index;
        Sd += d * d;
      }
      // With n = size, the formula is 1 - 6·Σd² / ((n-1)·n·(n+1)); the double cast comes before
      // the multiplication so the product is computed in double.
      return 1.0 - 6.0 * Sd / ((double)(size - 1) * size * (size + 1));
    }

    /// <summary>
    /// Counts how many entries from start onward equal value, stopping at the first different one;
    /// it uses exact equality and relies on the list being sorted.
    /// </summary>
    static int GetRCICorrespondingEntryCount(List<RCIEntry> rciEntries, double value, int start) {
      int i;
      for (i = start; i < rciEntries.Count; i++) {
	if (value != rciEntries[i].value)
	  break;
      }
      return i - start;
    }

    static ExecResult RetNil(BV target, EvalContext extra, BV[] args, BV result) {
      return ExecResult.Nil;
    }

    /// <summary>
    /// One arg n gives 0..n-1; two args a, b give a..b-1, so series(2, 5) is [2, 3, 4]. A nil
    /// argument counts as 0.
    /// </summary>
    static ExecResult IntSeries(BV target, EvalContext extra, BV[] args, BV result) {
      int first = 0, last = 0;
      if (args.Length == 1) {
	first = 0;
	BV x = args[0];
	if (!x.IsNil)
	  last = ((BInt)(x)).Value;
      } else {
	BV x = args[0];
	if (!x.IsNil)
	  first = ((BInt)(x)).Value;
	x = args[1];
	if (!x.IsNil)
	  last = ((BInt)(x)).Value;
      }
      // An empty or backward range (first >= last) returns Nil rather than an empty array.
      if (first < last) {
	BRegularArray array = (BRegularArray)result;
	// One counter BInt is reused for every slot, and its Value is updated before each BV.Let and
	// SetAt.
	BInt counter = new BInt(0);
	array.Extend(last - first);
	for (int i = 0; i < array.Count; i++) {
	  BV entry = array[i];
	  counter.Value = first + i;
	  BV.Let(ref entry, counter);
	  array.SetAt(i, entry);
	}
	return ExecResult.OK;
      } else {
	return ExecResult.Nil;
      }
    }

    /// <summary>
    /// Same ranges as IntSeries, in descending order: rseries(2, 5) is [4, 3, 2].
    /// </summary>
    static ExecResult IntRSeries(BV target, EvalContext extra, BV[] args, BV result) {
      int first = 0, last = 0;
      if (args.Length == 1) {
	first = 0;
	BV x = args[0];
	if (!x.IsNil)
	  last = ((BInt)(x)).Value;
      } else {
	BV x = args[0];
	if (!x.IsNil)
	  first = ((BInt)(x)).Value;
	x = args[1];
	if (!x.IsNil)
	  last = ((BInt)(x)).Value;
      }
      if (first < last) {
	BRegularArray array = (BRegularArray)result;
	BInt counter = new BInt(0);
	array.Extend(last - first);
	for (int i = 0; i < array.Count; i++) {
	  BV entry = array[i];
	  // Slot i holds last - 1 - i, so slot 0 holds the largest value and the final slot holds
	  // first.
	  counter.Value = last - 1 - i;
	  BV.Let(ref entry, counter);
	  array.SetAt(i, entry);
	}
	return ExecResult.OK;
      } else {
	return ExecResult.Nil;
      }
    }
  }
}
