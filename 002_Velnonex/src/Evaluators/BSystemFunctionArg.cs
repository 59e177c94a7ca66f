/*
 * Pairs a return type with the array of argument evaluators; the constructor stores both
 * references as given.
 */
using Velnonex.Script;
using Velnonex.Values;

namespace Velnonex.Evaluators
{
    public class BSystemFunctionArg
    {
        public Evaluator[] arg_evaluators;
        public BT retType;

        public BSystemFunctionArg(BT retT, Evaluator[] args)
        {
            retType = retT;
            arg_evaluators = args;
        }
    }
}
