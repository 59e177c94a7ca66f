/*
 * Turns a screening schema into a ready-to-use query. ConstructWithSchema parses the title and
 * column labels, compiles each column expression into a numeric evaluator or marks it as the rank
 * column, and compiles the optional filter into a boolean evaluator. The columns, indices and
 * filter are then exposed through read-only properties, while origin date, sort type and count
 * type are set separately through their setters. Until ConstructWithSchema runs, the read-only
 * properties hold only default values.
 */
using System;

using Brarevan;
using Brarevan.ORT;

using Hermes;
using Hermes.Dates;

using Velnonex.Environment;
using Velnonex.Evaluators;
using Velnonex.Values;

namespace Velnonex.Screening
{
	public class ScreeningQuery: ScreeningQueryBase
	{
		public enum SpecialColumn
		{
			None = 0,
			Rank,
		}
		/// <summary>
		/// A column either carries an evaluator or is special: the rank constructor stores a null
		/// evaluator, so only columns with SpecialColumn.None have one.
		/// </summary>
		public class Column
		{
			public string label;
			public SpecialColumn specialColumn;
			public StandAloneEvaluator evaluator;
			public NumberFormatter formatter;

			public Column(string l, StandAloneEvaluator e, NumberFormatter f)
			{
				label = l;
				specialColumn = SpecialColumn.None;
				evaluator = e;
				formatter = f;
			}
			public Column(string l, SpecialColumn sc, NumberFormatter f)
			{
				label = l;
				specialColumn = sc;
				evaluator = null;
				formatter = f;
			}
		}
		
		ScreeningSchema _source;
		string _title;
		Column[] _columns;
		int _mainColumnIndex;
		int _rankColumnIndex;
		StandAloneEvaluator _filter;
		int _originDate;
		ScreeningSortType _sortType;
		ScreeningResultCountType _countType;

		public ScreeningQuery()
		{
		}

		public ScreeningSchema SourceSchema
		{
			get { return _source; }
		}
		public Column[] Columns
		{
			get { return _columns; }
		}
		public StandAloneEvaluator FilterEvaluator
		{
			get { return _filter; }
		}
		public string Title
		{
			get { return _title; }
		}
		public int MainColumnIndex
		{
			get { return _mainColumnIndex; }
		}
		
		public int RankColumnIndex
		{
			get { return _rankColumnIndex; }
		}

		public int OriginDate
		{
			get { return _originDate; }
			set { _originDate = value; }
		}
		public ScreeningSortType SortType
		{
			get { return _sortType; }
			set { _sortType = value; }
		}
		public ScreeningResultCountType CountType
		{
			get { return _countType; }
			set { _countType = value; }
		}

		public void ConstructWithSchema(ScreeningSchema screening)
		{
			_source = screening;

			ScreeningExecutorBase.RegisterFunctions();

			StringBuilderWithExtensionKitItem sbek = new StringBuilderWithExtensionKitItem(screening);
			NumberFormatter defaultFormatter = new NumberFormatter("");

			_title = sbek.Parse(screening.title);

			int count = screening.column.Count;
			// An empty column list is rejected, and the message points at the title's location in
			// the schema.
			if (count == 0)
			{
				throw new FormatException(String.Format("{0} column要素は１つ以上必要です", screening.title.LocationString));
			}
			_columns = new Column[count];

			// The value -1 means there is no such column. For example, columns [rank, close,
			// volume] give a rank index of 0 and a main index of 1.
			_mainColumnIndex = -1;
			_rankColumnIndex = -1;

			for (int i = 0; i < screening.column.Count; ++i)
			{
				ScreeningSchemaColumn column = screening.column[i];

				string label = sbek.Parse(column.label);


				Column item;
				// A column whose expression is exactly rank becomes the rank column. If several
				// do, each overwrites the index, so the last one wins.
				if (column.expression.ParseOptionalString("") == "rank")
				{
					item = new Column(label, SpecialColumn.Rank, new NumberFormatter(""));
					_rankColumnIndex = i;
				}
				else
				{

					// Each numeric column gets its own build context, which the standalone
					// evaluator keeps together with its compiled expression.
					EvaluatorBuildContext context = new EvaluatorBuildContext(screening);
					context.Initialize(QuoteType.instance, LocalVariable.EmptyArray);
					IEvaluator e = EvaluatorBuilderFromText.Build(column.expression, context);
					// Only Double or Int results are accepted, so every non-rank column yields a
					// number for its formatter.
					if (e.BT != BT.Double && e.BT != BT.Int)
					{
						throw new FormatException(String.Format("{0} 型は数値である必要があります。", column.expression));
					}


					// When the column's format is omitted, the empty-pattern default formatter is
					// used.
					NumberFormatter formatter = NumberFormatter.Parse(column.format, defaultFormatter);

					item = new Column(label, new StandAloneEvaluator(e, context, BV.EmptyArray), formatter);

					// The main column is the first numeric column, skipping any rank column before
					// it.
					if (_mainColumnIndex == -1)
					{
						_mainColumnIndex = i;
					}
				}
				_columns[i] = item;

			}

			// An omitted filter leaves FilterEvaluator null. A filter that is present must
			// evaluate to Bool, or construction fails with a FormatException.
			if (screening.filter.IsOmitted)
			{
				_filter = null;
			}
			else
			{
				_filter = EvaluatorBuilderFromText.BuildStandAlone(screening.filter, screening, QuoteType.instance, LocalVariable.EmptyArray, BV.EmptyArray);
				if (_filter.BT != BT.Bool)
				{
					throw new FormatException(String.Format("{0} はbool型である必要があります。", screening.filter));
				}
			}
		}
	}
}
