/*
 * Tests a stock against a market condition written as names joined by '|', and is true when any
 * named check passes. The constructor maps each name to a static predicate on Market and
 * MarketSubType. GetParsedCondition splits a condition once and caches the resulting array of
 * checks under the whole string, so repeated conditions skip the split and the name lookups.
 */
using System;
using System.Collections.Generic;
using Velnonex.Data;

namespace Velnonex.Values
{
    public class StockProperties
    {
        public delegate bool Check(Stock s);

        /// <summary>
        /// Maps names to predicates; names are case-sensitive and fixed at construction.
        /// </summary>
        private Dictionary<string, Check> _primitives;
        /// <summary>
        /// Grows by one entry per distinct condition string and is never cleared.
        /// </summary>
        private Dictionary<string, Check[]> _cache;


        #region Implicits
        static Check isTokyo = delegate(Stock s)
        {
            return s.Market == StockExchange.T;
        };

        static Check isTokyoFirst = delegate(Stock s)
        {
            return s.Market == StockExchange.T && s.MarketSubType == StockExchangeSubType.Ichibu;
        };

        static Check isTokyoSecond = delegate(Stock s)
        {
            return s.Market == StockExchange.T && s.MarketSubType == StockExchangeSubType.Nibu;
        };

        static Check isTokyoMothers = delegate (Stock s)
        {
            return s.Market == StockExchange.T && s.MarketSubType == StockExchangeSubType.Mothers;
        };

        static Check isOsaka = delegate(Stock s)
        {
            return s.Market == StockExchange.O;
        };

        static Check isOsakaFirst = delegate(Stock s)
        {
            return s.Market == StockExchange.O && s.MarketSubType == StockExchangeSubType.Ichibu;
        };

        static Check isOsakaSecond = delegate(Stock s)
        {
            return s.Market == StockExchange.O && s.MarketSubType == StockExchangeSubType.Nibu;
        };

        static Check isJasdaq = delegate(Stock s)
        {
            return s.Market == StockExchange.J;
        };

        static Check isNagoya = delegate(Stock s)
        {
            return s.Market == StockExchange.Nagoya;
        };

        static Check isFukuoka = delegate(Stock s)
        {
            return s.Market == StockExchange.Fukuoka;
        };

        static Check isSapporo = delegate(Stock s)
        {
            return s.Market == StockExchange.Sapporo;
        };

        static Check isHercules = delegate(Stock s)
        {
            return s.Market == StockExchange.Hercules;
        };

        /// <summary>
        /// ETF and REIT look at the sub type only, so they match on any exchange.
        /// </summary>
        static Check isETF = delegate(Stock s)
        {
            return s.MarketSubType == StockExchangeSubType.ETF;
        };

        static Check isREIT = delegate(Stock s)
        {
            return s.MarketSubType == StockExchangeSubType.REIT;
        };

        /// <summary>
        /// Mothers is matched by sub type alone, unlike TM, which also requires the Tokyo exchange;
        /// Hercules is matched by exchange instead of sub type.
        /// </summary>
        static Check isEmerging = delegate(Stock s)
        {
            return s.MarketSubType == StockExchangeSubType.Mothers ||
                s.Market == StockExchange.Hercules ||
                s.MarketSubType == StockExchangeSubType.Ambitious ||
                s.MarketSubType == StockExchangeSubType.Centrex ||
                s.MarketSubType == StockExchangeSubType.QBoard;
        };
        #endregion

        public StockProperties()
        {
            _primitives = new Dictionary<string, Check>();
            _primitives.Add("T", isTokyo);
            _primitives.Add("T1", isTokyoFirst);
            _primitives.Add("T2", isTokyoSecond);
            _primitives.Add("TM", isTokyoMothers);
            _primitives.Add("O", isOsaka);
            _primitives.Add("O1", isOsakaFirst);
            _primitives.Add("O2", isOsakaSecond);
            _primitives.Add("J", isJasdaq);
            _primitives.Add("N", isNagoya);
            _primitives.Add("F", isFukuoka);
            _primitives.Add("S", isSapporo);
            _primitives.Add("H", isHercules);

            _primitives.Add("ETF", isETF);
            _primitives.Add("REIT", isREIT);
            _primitives.Add("EM", isEmerging);

            _cache = new Dictionary<string, Check[]>();
        }

        /// <summary>
        /// Works as an OR with early exit: "T1|EM" is true for a Tokyo first-section stock or for
        /// any emerging one, checked in that order. A null condition throws from the cache lookup,
        /// and an empty string throws KeyNotFoundException because "" is not a known name.
        /// </summary>
        public bool CheckMarket(Stock stock, string cond)
        {
            Check[] checks = GetParsedCondition(cond);

            foreach (Check c in checks)
            {
                if (c(stock)) return true;
            }

            return false;
        }

        Check[] GetParsedCondition(string cond)
        {
            Check[] nodes;

            if (!_cache.TryGetValue(cond, out nodes))
            {
                List<Check> l = new List<Check>();

                // Names are not trimmed, so "T1 | EM" looks up "T1 " and fails.
                foreach (string node in cond.Split('|'))
                {
                    // An unknown name throws here, before anything is cached, so a bad condition
                    // throws again on every call.
                    l.Add(_primitives[node]);
                }

                nodes = l.ToArray();
                _cache.Add(cond, nodes);
            }

            return nodes;
        }
    }
}
