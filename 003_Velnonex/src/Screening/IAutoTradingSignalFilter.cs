/*
 * Defines the kinds of result a trading signal can end with, a screening method choice, and a
 * filter contract that is started with a query and a parameter string, then asked to accept each
 * new signal and allowed to edit a new signal set.
 */
using System.Threading;
using System.Collections.Generic;

namespace Velnonex.Screening
{
    public enum SignalResultType
    {
        None,
        Exit,
        Losscut,
        Duplicated,
        Timeout,
        EndOfData
    }
    /// <summary>
    /// CloseAfterClose is an alias with the same value as Zenjistuhi.
    /// </summary>
    public enum JaldelioScreeningMethod { Zenjistuhi, Yosen, CloseAfterClose = Zenjistuhi }
    public interface IAutoTradingSignalFilter
    {
        void StartAutoTrading(AutoTradingQuery query, string filterparameter);
        bool QueryPassNewSignal(SignalResult sr, AutoTradingResult currentResult);
        void ModifyNewSignalSet(AutoTradingExecution at, List<SignalResult> signals);
    }
}
