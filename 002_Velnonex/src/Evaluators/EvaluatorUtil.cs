/*
 * Builds a conversion evaluator that turns an integer into a double and writes the number into the
 * BDouble destination the conversion evaluator supplies.
 */
using System;

using Velnonex.Values;

namespace Velnonex.Evaluators {
	internal static class EvaluatorUtil {
		public static Evaluator CreateI2D(EvaluatorBuildContext ctx, Evaluator content) { //IからDへの変換専用
			return new TypeConversionEvaluator<BInt, BDouble>(
				ctx,
				BT.Double,
				content,
				delegate(BInt val, BDouble dest) { dest.Value = (double)val.Value; }
			);
		}
	}
}
