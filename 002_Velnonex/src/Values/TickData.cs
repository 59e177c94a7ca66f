/*
 * Holds one trade tick and exposes it to the script engine. TickData carries time, price, volume,
 * spread and a TickItaRelation. TickDataType is the single script type object for it: it supplies
 * a nil prototype and a zero-filled new instance, and registers accessor functions that read a
 * tick and write into a result value that the engine supplies.
 */
using Velnonex.Script;

namespace Velnonex.Values
{
    public class TickData : BV
    {
        int _time;
        int _price;
        int _volume;
        int _spread;
        TickItaRelation _itaRelation;

        public TickData(int time, int price, int volume, int spread, TickItaRelation rel)
        {
            _time = time;
            _price = price;
            _volume = volume;
            _spread = spread;
            _itaRelation = rel;
        }
        /// <summary>
        /// Copies through Let, so it copies exactly the fields Let does.
        /// </summary>
        public TickData(TickData t)
        {
            Let(t);
        }

        /// <summary>
        /// Nil is marked by price and volume both being -1, the values TickDataType gives its nil
        /// prototype; a tick with only one of them at -1 is not nil.
        /// </summary>
        public override bool IsNil
        {
            get { return _price == -1 && _volume == -1; }
        }

        /// <summary>
        /// Copies all five fields from another TickData; any other kind of BV makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public override void Let(BV value)
        {
            TickData t = (TickData)value;
            this._time = t._time;
            this._price = t._price;
            this._volume = t._volume;
            this._spread = t._spread;
            this._itaRelation = t._itaRelation;
        }

        public int Time
        {
            get { return _time; }
        }
        /// <summary>
        /// Formats through BTime, so the text follows BV's default time format rather than showing
        /// the raw int.
        /// </summary>
        public string TimeAsString
        {
            get { return BV.DefaultFormat(new BTime(_time)); }
        }
        public int Price
        {
            get { return _price; }
        }
        public int Volume
        {
            get { return _volume; }
        }
        public int Spread
        {
            get { return _spread; }
        }
        public TickItaRelation TickItaRelation
        {
            get { return _itaRelation; }
        }

        public override void Format(BVFormatter formatter)
        {
            formatter.TickData(this);
        }

        public override BT BT
        {
            get
            {
                return TickDataType.instance;
            }
        }

        /// <summary>
        /// The only mutator besides Let; TextTimeAndSalesReader uses it to spread ticks that share
        /// a time.
        /// </summary>
        public void SetTime(int time)
        {
            _time = time;
        }
    }

    public class TickDataType : BObjectT
    {
        /// <summary>
        /// Private, so the static constructor makes the only instance. The prototype passed to the
        /// base has price and volume -1, so it reports IsNil.
        /// </summary>
        TickDataType()
            : base("TickData", new TickData(0, -1, -1, 0, TickItaRelation.Unknown))
        { }

        public static TickDataType instance;

        static TickDataType()
        {
            instance = new TickDataType();
        }
        
        /// <summary>
        /// New instances are zero-filled, not nil: price and volume of 0 make IsNil false.
        /// </summary>
        public override BV CreateInstance()
        {
            return new TickData(0, 0, 0, 0, TickItaRelation.Unknown);
        }

        /// <summary>
        /// All six functions take no arguments and are bound to TickData. Each writes into a result
        /// of its declared return type, which the casts to BTime, BInt or BBoolean below depend on.
        /// </summary>
        public override void RegisterFunctionsTo(FunctionLibrary lib, SystemFunctionLibrary sys)
        {
            BT td = TickDataType.instance;

            {
                BT[] noArg = FunctionLibrary.noArg;
                lib.DefineInternalFunction("time", td, BT.Time, noArg, new BInternalExecution(GetTime));
                lib.DefineInternalFunction("price", td, BT.Int, noArg, new BInternalExecution(GetPrice));
                lib.DefineInternalFunction("volume", td, BT.Int, noArg, new BInternalExecution(GetVolume));
                lib.DefineInternalFunction("spread", td, BT.Int, noArg, new BInternalExecution(GetSpread));
                lib.DefineInternalFunction("buy", td, BT.Bool, noArg, new BInternalExecution(IsBuyOrder));
                lib.DefineInternalFunction("sell", td, BT.Bool, noArg, new BInternalExecution(IsSellOrder));
            }
        }
        static ExecResult GetTime(BV target, EvalContext extra, BV[] args, BV result)
        {
            ((BTime)result).LetInt(ToTickData(target).Time);
            return ExecResult.OK;
        }
        static ExecResult GetPrice(BV target, EvalContext extra, BV[] args, BV result)
        {
            ((BInt)result).Value = ToTickData(target).Price;
            return ExecResult.OK;
        }
        static ExecResult GetVolume(BV target, EvalContext extra, BV[] args, BV result)
        {
            ((BInt)result).Value = ToTickData(target).Volume;
            return ExecResult.OK;
        }
        static ExecResult GetSpread(BV target, EvalContext extra, BV[] args, BV result)
        {
            ((BInt)result).Value = ToTickData(target).Spread;
            return ExecResult.OK;
        }
        /// <summary>
        /// buy is true only for Ask and sell only for Bid; Unknown, as set by the text reader,
        /// makes both false.
        /// </summary>
        static ExecResult IsBuyOrder(BV target, EvalContext extra, BV[] args, BV result)
        {
            ((BBoolean)result).Value = ToTickData(target).TickItaRelation == TickItaRelation.Ask;
            return ExecResult.OK;
        }
        static ExecResult IsSellOrder(BV target, EvalContext extra, BV[] args, BV result)
        {
            ((BBoolean)result).Value = ToTickData(target).TickItaRelation == TickItaRelation.Bid;
            return ExecResult.OK;
        }

        static TickData ToTickData(BV target)
        {
            return (TickData)(target);
        }
    }
}
