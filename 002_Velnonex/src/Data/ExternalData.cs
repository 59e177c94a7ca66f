/*
 * Moves per-stock time-and-sales ticks between the intraday provider and a binary stream, and
 * parses a plain-text tick list into a TimeAndSales. The writer reserves room for a header, writes
 * each stock's 16-byte tick records, then seeks back to fill in magic number, version, date, count
 * and a table of (code, offset) pairs that ends in a sentinel. The reader checks that header and
 * uses consecutive offsets only to count how many records belong to each stock, reading the
 * records in order. The text reader sorts lines by time and spreads ticks that share a time over
 * the next 60 time units.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Velnonex.Values;

namespace Velnonex.Data
{
    public abstract class BinaryTimeAndSalesIO
    {
        /// <summary>
        /// Written first in the header; the reader rejects a stream that starts with any other int.
        /// </summary>
        public const int MAGIC_NUMBER = 0xDA0A;
        /// <summary>
        /// Bytes per tick record: four 32-bit ints for time, price, volume and relation. Table
        /// offsets differ by multiples of this.
        /// </summary>
        public const int TICKDATA_SIZE = 16;

        /// <summary>
        /// One header table entry holds a stock's numeric code and the byte position where its
        /// ticks begin, counted from the start of the header. The last entry is a sentinel whose
        /// offset marks the end of the data.
        /// </summary>
        public struct OffsetInfo
        {
            public int code;
            public int offset;
        }

        protected int _version;
        protected int _rawDate;
        protected OffsetInfo[] _offsets;

        public int Version
        {
            get { return _version; }
        }
        public int RawDate
        {
            get { return _rawDate; }
        }

        /// <summary>
        /// Both reader and writer go through the intraday provider, so a load replaces the ticks
        /// that the rest of the program sees for that stock.
        /// </summary>
        internal static TimeAndSales GetTimeAndSales(Stock stock)
        {
            return VelnonexRoot.IntraDayTradeProvider.Lookup(stock).TimeAndSales;
        }
    }

    public class BinaryTimeAndSalesReader : BinaryTimeAndSalesIO
    {
        Stream _strm;
        public BinaryTimeAndSalesReader(Stream strm)
        {
            _strm = strm;
        }

        /// <summary>
        /// Reads the header and refills the provider's TimeAndSales for each listed stock, then
        /// returns the table including the sentinel. The stream must be positioned at the header,
        /// and records are read back to back, so the tick data must follow the table with no gap.
        /// </summary>
        public  OffsetInfo[] LoadAndImport()
        {
            BinaryReader r = new BinaryReader(_strm);

            if (r.ReadInt32() != MAGIC_NUMBER) this.FormatError();
            _version = r.ReadInt32();
            if (_version != 1) this.FormatError();
            this._rawDate = r.ReadInt32();
            // Number of stocks; the table that follows has one more entry, the sentinel.
            int size = r.ReadInt32();
            if (size < 0 || size > 10000) this.FormatError();
            _offsets = new OffsetInfo[size + 1];

            for (int i = 0; i < _offsets.Length; i++)
            {
                _offsets[i].code = r.ReadInt32();
                _offsets[i].offset = r.ReadInt32();
            }
            // Stops one entry short because the sentinel has no ticks; it only closes the last
            // stock's range.
            for (int i = 0; i < _offsets.Length - 1; i++)
            {
                Stock stock = VelnonexRoot.GlobalStockCollection.FindExact(
                    _offsets[i].code.ToString()).Primary;

                TimeAndSales bldr = GetTimeAndSales(stock);
                // Existing ticks for the stock are dropped before the file's ticks are added.
                bldr.Clear();

                // Example: offsets 40 and 88 give (88-40)/16 = 3 ticks.
                int ticks = (_offsets[i + 1].offset - _offsets[i].offset) / TICKDATA_SIZE;

                if (ticks < 0 || ticks > 65536) this.FormatError();
                for (int j = 0; j < ticks; j++)
                {
                    int time = r.ReadInt32();
                    int price = r.ReadInt32();
                    int volume = r.ReadInt32();
                    TickItaRelation rel = (TickItaRelation)r.ReadInt32();

                    bldr.Add(time, price, volume, rel);
                }
            }
            return _offsets;
        }

        /// <summary>
        /// Any failed check ends the load with a plain IOException; stocks already processed keep
        /// their newly loaded ticks.
        /// </summary>
        void FormatError()
        {
            throw new IOException();
        }
    }

    public class BinaryTimeAndSalesWriter : BinaryTimeAndSalesIO
    {
        Stream _strm;
        /// <summary>
        /// The stream must support Position and Seek, since Write skips ahead and later comes back.
        /// </summary>
        public BinaryTimeAndSalesWriter(Stream strm)
        {
            _strm = strm;
            _version = 1;
        }

        /// <summary>
        /// Writes one file for the collection at the stream's current position. Each stock's
        /// Profile.Code must parse as an int. When this returns, the stream sits just after the
        /// header table, not at the end of the tick data.
        /// </summary>
        public void Write(int raw_date, ListedStockCollection collection)
        {
            this._rawDate = raw_date;

            _offsets = new OffsetInfo[collection.Count + 1];
            long first_pos = _strm.Position;

            // Header size is four ints (magic, version, date, count) plus two per table entry.
            // Example: 2 stocks give 3 entries and (2*3+4)*4 = 40 bytes, so the first stock's
            // ticks start at offset 40.
            int listSizeEntireLength = (int)((2 * _offsets.Length + 4) * sizeof(int));
            _strm.Seek(listSizeEntireLength, SeekOrigin.Current);

            BinaryWriter bw = new BinaryWriter(_strm);
            int offset = listSizeEntireLength;
            int index = 0;

            foreach (Stock stock in collection)
            {
                _offsets[index].code = int.Parse(stock.Profile.Code);
                // Offsets are relative to first_pos, so the layout holds wherever in the stream
                // the file starts.
                _offsets[index].offset = offset;

                TimeAndSales tas = GetTimeAndSales(stock);

                for (int i = 0, max = tas.Count; i < max; i++)
                {
                    TickData td = tas.TickAt(i);
                    bw.Write(td.Time);
                    bw.Write(td.Price);
                    bw.Write(td.Volume);
                    bw.Write((int)(td.TickItaRelation));
                }
                index++;
                // A stock with no ticks gets the same offset as the next one, which the reader
                // turns into 0 ticks.
                offset += TICKDATA_SIZE * tas.Count;
            }
            // The sentinel has code 0 and the end offset, so the reader can size the last stock's
            // range.
            _offsets[index].code = 0;
            _offsets[index].offset = offset;
            // Flushed before seeking back so the buffered tick bytes land at their reserved
            // positions.
            bw.Flush();

            _strm.Seek(first_pos, SeekOrigin.Begin);
            bw = new BinaryWriter(_strm);
            bw.Write(MAGIC_NUMBER);
            bw.Write(_version);
            bw.Write(_rawDate);
            // The count excludes the sentinel; the reader adds one back.
            bw.Write(collection.Count);
            for (int i = 0; i < _offsets.Length; i++)
            {
                bw.Write(_offsets[i].code);
                bw.Write(_offsets[i].offset);
            }

            bw.Flush();
        }
    }

    public class TextTimeAndSalesReader
    {
        public TimeAndSales Read(TextReader reader)
        {
            TimeAndSales tas = new TimeAndSales();
            List<TickData> list = new List<TickData>();

            // Reads to the end of input; a blank line or one with fewer than three columns throws
            // from ParseTickData.
            for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
            {
                list.Add(this.ParseTickData(line));
            }

            // Orders ticks by time. List.Sort is not stable, so ticks with equal times may change
            // order.
            list.Sort(delegate(TickData t1, TickData t2)
            {
                return t1.Time - t2.Time;
            });

            // Runs after sorting because it only groups equal times that sit next to each other.
            this.ModifyTime(list);
            foreach (TickData t in list)
            {
                tas.Add(t);
            }

            return tas;
        }

        TickData ParseTickData(string line)
        {
            // Columns are split on one or more spaces and read as time, price and volume; extra
            // columns are ignored. Spread is set to 0 and the relation to Unknown because the text
            // carries neither.
            string[] cols = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (cols.Length < 3) throw new IOException("TickData format error(line=[" + line + "])");

            TickData t = new TickData(BTime.ParseToInt(cols[0]), int.Parse(cols[1]), int.Parse(cols[2]),
                0, TickItaRelation.Unknown);
            return t;
        }

        /// <summary>
        /// For a run of count ticks with the same time, tick i gets time + 60*i/count with integer
        /// division. Example: three ticks at t become t, t+20 and t+40. The first tick of a run
        /// keeps its time, and a tick alone in its run is untouched.
        /// </summary>
        void ModifyTime(List<TickData> r)
        {
            for (int first_index = 0; first_index < r.Count; )
            {
                int last_index = first_index + 1;
                // The loop has an empty body; its header alone moves last_index past every tick
                // with the same time as the first one.
                for (int time = r[first_index].Time;
                    last_index < r.Count && r[last_index].Time == time;
                    last_index++)
                {
                }

                if (last_index > first_index+1)
                {
                    int count = last_index - first_index;
                    for (int i = 1; i < count; i++)
                    {
                        r[first_index + i].SetTime(r[first_index+i].Time + (60 * i / count));
                    }
                }

                first_index = last_index;
            }
        }
    }
}
