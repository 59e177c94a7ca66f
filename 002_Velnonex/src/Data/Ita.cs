/*
 * Models one side of an order book as a fixed number of price rows and computes how the visible
 * rows changed between two moments. Ita holds the rows for the ask or bid side; SetDirect fills
 * them, and IsOrdered checks that visible rows come first, with ask prices rising and bid prices
 * falling by index. ItaMotion.Create merges an earlier and a later Ita into SashineMotion records
 * that say whether a price row moved, appeared, disappeared or was overtaken. The SashineMotion
 * objects are preallocated and overwritten on every Create, so references kept from a previous run
 * see the new data.
 */
using System;
using Velnonex.Values;

namespace Velnonex.Data {
    /// <summary>
    /// 気配  
    /// </summary>
    public class Ita {

        private Sashine[] _sashine;
        private AskBid _askbid;

        /// <summary>
        /// 最大気配本数を指定して初期化します。
        /// 何本分の気配を保持するのかを指定するのみで、値自身はSet***で入れてやる必要があります。
        /// </summary>
        /// <param name="size">最大気配本数</param>
        /// <param name="askbid">売り気配か買い気配か</param>
        public Ita(int size, AskBid askbid) {
            _askbid = askbid;
            _sashine = new Sashine[size];
            // Every slot gets a Sashine object up front, so SashineAt never returns null and
            // SetDirect can write into existing rows.
            for (int i = 0; i < _sashine.Length; i++) {
                _sashine[i] = new Sashine(0, 0, i);
            }
        }

        public int Size {
            get {
                return _sashine.Length;
            }
        }

        public AskBid AskBid {
            get {
                return _askbid;
            }
        }

        /// <summary>
        /// 見えている気配の本数、つまり最後の見える気配のインデックス+1を返す
        /// </summary>
        public int VisibleSashineCount {
            get {
                // Scans from the bottom, so hidden rows before the last visible one still count:
                // visibility [visible, hidden, visible, hidden] gives 3.
                for (int i = _sashine.Length - 1; i >= 0; i--) {
                    if (_sashine[i].Visible) return i + 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// インデックスを指定して、気配をセットアップする
        /// </summary>
        /// <param name="index"></param>
        /// <param name="price"></param>
        /// <param name="volume"></param>
        public void SetDirect(int index, int price, int volume) {
            // Shorthand that makes the row visible with order count 0 and no remark; index must be
            // below Size or the array access throws.
            SetDirect(index, price, volume, 0, SashineRemark.None, true);
        }

        public void SetDirect(int index, int price, int volume, bool visible) {
            SetDirect(index, price, volume, 0, SashineRemark.None, visible);
        }

        public void SetDirect(int index, int price, int volume, int ordercount, SashineRemark rem, bool visible) {
            // Rows are updated in place, so a Sashine obtained earlier from SashineAt shows these
            // new values.
            Sashine s = _sashine[index];
            s.Price = price;
            s.Volume = volume;
            s.Visible = visible;
            s.OrderCount = ordercount;
            s.Remark = rem;
        }

        /// <summary>
        /// 気配値を取得する
        /// </summary>
        /// <param name="index"></param>
        public Sashine SashineAt(int index) {
            return _sashine[index];
        }

        /// <summary>
        /// 表示されている気配だけを取得する。非表示になっているものはnullです。
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Sashine VisibleSashineAt(int index) {
            Sashine s = _sashine[index];
            // ItaMotion.Create handles a null here the same way as a side that has run out of
            // rows.
            return s.Visible ? s : null;
        }

        /// <summary>
        /// 設定されている値が妥当かどうかを調べる。見えている気配値は順序だっている必要がある
        /// </summary>
        /// <returns></returns>
        public bool IsOrdered() {
            for (int i = 0; i < _sashine.Length - 1; i++) {
                Sashine s1 = _sashine[i];
                Sashine s2 = _sashine[i + 1];
                // A hidden row may only be followed by hidden rows, and prices must change
                // strictly, so equal neighbours fail. On the ask side 100, 101, 102 passes and
                // 100, 100 fails; the bid side needs 102, 101, 100.
                if (s1.Visible) {
                    if (s2.Visible) {
                        if (_askbid == AskBid.Ask) {
                            if (s1.Price >= s2.Price)
                                return false;
                        }
                        else {
                            if (s1.Price <= s2.Price)
                                return false;
                        }
                    }
                }
                else if (s2.Visible) return false;
            }
            return true;
        }

        public void Import(Ita src) {
            // Copies row by row through Sashine.Import; src must have at least as many rows as
            // this Ita.
            for (int i = 0; i < _sashine.Length; i++)
                _sashine[i].Import(src._sashine[i]);
        }

        public void Import(Ita src, int length) {
            // Copies only the first length rows; length must not exceed the size of either Ita.
            for (int i = 0; i < length; i++)
                _sashine[i].Import(src._sashine[i]);
        }
    }

    //気配値の、時点tから時点t+1への変化を表す.IndexはUIにおける位置を表すものではない
    public class SashineMotion {
        private Sashine _sashine; //時点tでの値の複製
        private int _srcIndex; //時点tでのインデックス。なければ-1
        private int _destIndex; //時点t+1でのインデックス。なければ-1
        private int _diff; //異動度合い
        private SashineAction _action;
        private SashinePriceEffect _priceEffect;
        private SashinePriceMotion _priceMotion;

        public SashineMotion() {
            // One SashineMotion is reused: each of Move, ScrollIn, ScrollOut, FadeIn and FadeOut
            // copies the row into the same internal Sashine and resets PriceEffect and PriceMotion
            // to None.
            _sashine = new Sashine();
        }

        public Sashine Sashine {
            get {
                return _sashine;
            }
        }

        public int SrcIndex {
            get {
                return _srcIndex;
            }
        }

        public int DestIndex {
            get {
                return _destIndex;
            }
        }

        public int Diff {
            get {
                return _diff;
            }
        }

        public SashineAction Action {
            get {
                return _action;
            }
        }

        public SashinePriceEffect PriceEffect {
            get {
                return _priceEffect;
            }
            set {
                _priceEffect = value;
            }
        }

        public SashinePriceMotion PriceMotion {
            get {
                return _priceMotion;
            }
            set {
                _priceMotion = value;
            }
        }

        public void Move(Sashine sashine, int srcIndex, int destIndex, int diff) {
            _sashine.Import(sashine);
            _srcIndex = srcIndex;
            _destIndex = destIndex;
            _diff = diff;
            _action = SashineAction.Move;
            _priceEffect = SashinePriceEffect.None;
            _priceMotion = SashinePriceMotion.None;
        }

        public void ScrollIn(Sashine sashine, int destIndex) {
            _sashine.Import(sashine);
            // -1 marks that the price had no row at time t and only appears at t+1.
            _srcIndex = -1;
            _destIndex = destIndex;
            _action = SashineAction.ScrollIn;
            _priceEffect = SashinePriceEffect.None;
            _priceMotion = SashinePriceMotion.None;
        }

        public void ScrollOut(Sashine sashine, int srcIndex) {
            _sashine.Import(sashine);
            _srcIndex = srcIndex;
            _destIndex = -1;
            _action = SashineAction.ScrollOut;
            _priceEffect = SashinePriceEffect.None;
            _priceMotion = SashinePriceMotion.None;
        }

        public void FadeIn(Sashine sashine, int destIndex) {
            _sashine.Import(sashine);
            // FadeIn and FadeOut put the same index in SrcIndex and DestIndex, while the scroll
            // actions use -1 on one side.
            _srcIndex = destIndex;
            _destIndex = destIndex;
            _action = SashineAction.FadeIn;
            _priceEffect = SashinePriceEffect.None;
            _priceMotion = SashinePriceMotion.None;
        }

        public void FadeOut(Sashine sashine, int srcIndex) {
            _sashine.Import(sashine);
            _srcIndex = srcIndex;
            _destIndex = srcIndex;
            _action = SashineAction.FadeOut;
            _priceEffect = SashinePriceEffect.None;
            _priceMotion = SashinePriceMotion.None;
        }
    }

    //気配値の、時点tから時点t+1への変化
    public class ItaMotion {
        private SashineMotion[] _motions;
        private int _size;
        private int _itaSize;
        private AskBid _askbid;

        public ItaMotion(int size) {
            _itaSize = size;
            // Each merge step consumes at least one row from the snapshot or the current side, so
            // when both sides have size visible rows, at most 2 * size motions are produced.
            _motions = new SashineMotion[size * 2];
            for (int i = 0; i < _motions.Length; i++)
                _motions[i] = new SashineMotion();
        }

        public int Size {
            get {
                return _size;
            }
        }

        public int ItaSize {
            get {
                return _itaSize;
            }
        }

        public AskBid AskBid {
            get {
                return _askbid;
            }
        }

        public SashineMotion MotionAt(int index) {
            return _motions[index];
        }

        public void ClearPriceEffect() {
            // Only the first Size motions of the last Create are touched; slots past that keep
            // data from earlier runs.
            for (int i = 0; i < _size; i++)
                _motions[i].PriceEffect = SashinePriceEffect.None;
        }

        public void ClearPriceMotion() {
            for (int i = 0; i < _size; i++)
                _motions[i].PriceMotion = SashinePriceMotion.None;
        }

        public SashineMotion FindByPrice(int price) {
            // Returns the first match in merge order, or null if no motion of the last Create has
            // that price.
            for (int i = 0; i < _size; i++) {
                if (_motions[i].Sashine.Price == price)
                    return _motions[i];
            }
            return null;
        }

        public SashineMotion FindByPriceMotion(SashinePriceMotion motion) {
            // Create resets every PriceMotion to None, so matches come only from values set by
            // callers afterwards.
            for (int i = 0; i < _size; i++) {
                if (_motions[i].PriceMotion == motion)
                    return _motions[i];
            }
            return null;
        }

        public void Create(Ita snapshot, Ita current) {
            // The side is taken from snapshot; current.AskBid is not read.
            _askbid = snapshot.AskBid;

            int snapshot_index = 0;
            int current_index = 0;
            int my_index = 0;

            int snapshot_rows = snapshot.VisibleSashineCount;
            int current_rows = current.VisibleSashineCount;

            // Walks both sides like a merge of two sorted lists, relying on each being ordered as
            // IsOrdered requires. Equal prices become a Move whose Diff is new volume minus old
            // volume, for example 300 after 500 gives -200.
            while (snapshot_index < snapshot_rows || current_index < current_rows) {
                Sashine s1 = (snapshot_index == snapshot_rows) ? null : snapshot.VisibleSashineAt(snapshot_index);
                Sashine s2 = (current_index == current_rows) ? null : current.VisibleSashineAt(current_index);

                if (s1 == null) { //現れた
                    _motions[my_index++].ScrollIn(s2, current_index++);
                }
                else if (s2 == null) { //前にあったものがなくなった
                    _motions[my_index++].ScrollOut(s1, snapshot_index++);
                }
                else if (s1.Price == s2.Price) {
                    _motions[my_index++].Move(s2, snapshot_index++, current_index++, s2.Volume - s1.Volume);
                }
                else {
                    // The row whose price comes first in book order is consumed. On the ask side,
                    // snapshot 100 against current 101 gives stock_out true, so 100 fades out; on
                    // the bid side the same prices give false, so 101 fades in.
                    bool stock_out = (snapshot.AskBid == AskBid.Bid) ^ (s1.Price < s2.Price);
                    if (stock_out) {
                        _motions[my_index++].FadeOut(s1, snapshot_index++); //FadeOutはMoveの一種
                    }
                    else {
                        _motions[my_index++].FadeIn(s2, current_index++); //FadeInはMoveの一種
                    }
                }
            }
            // Size tells readers how many entries of MotionAt are valid for this Create.
            _size = my_index;
        }
    }
}
