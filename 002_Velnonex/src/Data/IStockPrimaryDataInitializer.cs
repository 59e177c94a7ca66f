/*
 * Reports a loading failure with its exception and tells whether loading completed.
 */
using System;
using Poderosa;

namespace Velnonex.Data {
    public interface IStockPrimaryDataInitializer : IAdaptable {
        void FailLoading(Exception ex);
        bool IsCompleted { get; }
    }
}
