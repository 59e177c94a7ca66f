/*
 * Holds the rows of a screening run and decides their order. Each item pairs a stock profile with
 * one value per query column, in the order of the query's Columns. The inherited sort uses this
 * class's comparison, which turns the main column into a double and compares in the direction the
 * query asks for.
 */
using System;
using Velnonex.Values;

namespace Velnonex.Screening {
    /// <summary>
    /// スクリーニング結果の一件
    /// </summary>
    /// <remarks>
    /// ScreeningQuery#Columns と同じ順序でこれらの列が存在しなければならない
    /// </remarks>
    public class ScreeningResultItem :ScreeningResultItemBase {
        /// <summary>
        /// Indexed like ScreeningQuery.Columns; slots for special columns may be null.
        /// </summary>
        private BV[] _results;

        public ScreeningResultItem(Velnonex.Data.AbstractStockProfile prof, BV[] results)
            :base(prof){
            _results = results;
        }

        public BV[] Results {
            get {
                return _results;
            }
        }

    }

    /// <summary>
    /// スクリーニング結果
    /// </summary>
    /// <remarks>
    /// スクリーニングが終われば使いまわしを考慮せずに捨てられる。
    /// </remarks>
    public class ScreeningResult: ScreeningResultBase<ScreeningResultItem> {
        private ScreeningQuery _query;

        public ScreeningResult(ScreeningQuery query)
            : base() {
            _query = query;
        }

        /// <summary>
        /// Descending order is made by swapping the two arguments instead of negating the result.
        /// </summary>
        protected override Comparison<ScreeningResultItem> GetSortComparison() { 
            if (_query.SortType == ScreeningSortType.Ascending) {
                return delegate(ScreeningResultItem i1, ScreeningResultItem i2) {
                    return GetPrimaryValueAsDouble(i1).CompareTo(GetPrimaryValueAsDouble(i2));
                };
            }
            else {
                return delegate(ScreeningResultItem i1, ScreeningResultItem i2) {
                    return GetPrimaryValueAsDouble(i2).CompareTo(GetPrimaryValueAsDouble(i1));
                };
            }
        }

        /// <summary>
        /// Values that are not numeric become 0 through BVToDouble, so a descending sort of BInt 3,
        /// nil and BDouble 1.5 gives 3, 1.5, nil.
        /// </summary>
        private double GetPrimaryValueAsDouble(ScreeningResultItem i) {
            BV v = i.Results[_query.MainColumnIndex];
            return ScreeningUtil.BVToDouble(v);
        }

        public ScreeningQuery Query {
            get {
                return _query;
            }
        }
    }
}
