/*
 * Wraps a Velnonex.Data.Stock reference as a script value of type Stock; it is nil while no stock
 * is set, as after the parameterless constructor.
 */
namespace Velnonex.Values
{
    /// <summary>
    /// 銘柄
    /// </summary>
    public class StockRef : BV
    {
        Velnonex.Data.Stock _stock;

        public StockRef()
        {
            _stock = null;
        }

        public StockRef(Velnonex.Data.Stock stock)
        {
            _stock = stock;
        }

        public override bool IsNil
        {
            get
            {
                return _stock == null;
            }
        }

        public override void Format(BVFormatter formatter)
        {
            formatter.Stock(this);
        }

        public override void Let(BV value)
        {
            // Shares the other value's Stock object rather than copying it; value must be a
            // StockRef or the cast throws.
            _stock = ((StockRef)value)._stock;
        }

        public Velnonex.Data.Stock Stock
        {
            get
            {
                return _stock;
            }
            set
            {
                _stock = value;
            }
        }


        public override BT BT
        {
            get
            {
                return StockType.instance;
            }
        }
    }
}
