/*
 * Holds an array of dates and gives access by position, the last date (null when empty),
 * appending, and a linear search by integer date value.
 */
using System;

namespace Velnonex.Values
{
    public class QuoteDateMap
    {
        BDate[] _dates;

        public QuoteDateMap(BDate[] dates)
        {
            _dates = dates;
        }

        public int Length
        {
            get
            {
                return _dates.Length;
            }
        }

        public BDate DateAt(int index)
        {
            return _dates[index];
        }

        public BDate LastDate
        {
            get
            {
                if (_dates.Length == 0)
                {
                    return null;
                }
                return _dates[_dates.Length - 1];
            }
        }

        public void AddDate(BDate date)
        {
            // Each append allocates an array one longer and copies the old one into it, so n
            // appends cost O(n²) copies in all.
            BDate[] copy = new BDate[_dates.Length + 1];
            Array.Copy(_dates, copy, _dates.Length);
            copy[copy.Length - 1] = date;          // 最後に追加日をセット
            _dates = copy;
        }

        public int FindDate(int date)
        {
            // Returns the first position whose AsInt equals date, or -1 if there is none.
            for (int i = 0; i < _dates.Length; i++)
            {
                if (_dates[i].AsInt() == date)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
