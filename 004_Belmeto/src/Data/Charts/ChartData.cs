/*
 * Chart data containers that write their contents into a NameValueCollection as chart query
 * parameters. ChartSeriesData<T> holds one array per series plus shared axis labels;
 * ChartSimpleData<T> holds one value per label. Setup uses Add, which appends to an existing key,
 * so running it twice on one collection would produce comma-joined duplicates.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Belmeto.Data.Charts
{
	public class ChartSeriesData<T> : IChartData, IChartDataSeries, IEnumerable<IEnumerable<T>>
	{
		public ChartSeriesData(IEnumerable<string> headers)
		{
			this.Headers    = headers.ToArray();
			this.DataSeries = new List<T[]>();
		}

		public bool AutoScale { get; set; }

		public List<T[]> DataSeries { get; }

		public string[] Headers { get; }

		/// <summary>
		/// The larger of the label count and the longest series: 3 headers and rows of 5 and 2 give
		/// 5. With no series added, Max on the empty list throws.
		/// </summary>
		public int MaxCount => System.Math.Max(this.Headers.Length, this.DataSeries.Max(row => row.Length));

		public int SeriesCount => this.DataSeries.Count;

		public string[] SeriesLegend { get; set; }

		public void Add(IEnumerable<T> row)
		{
			this.DataSeries.Add(row.ToArray());
		}

		public IEnumerator<IEnumerable<T>> GetEnumerator()
		{
			return this.DataSeries.GetEnumerator();
		}

		public void Setup(NameValueCollection target)
		{
			// Labels are joined in reverse order, so headers {"Jan","Feb"} become "Feb|Jan".
			var xAxis = string.Join("|", this.Headers.Reverse());
			// Values within a series are comma-joined and series are pipe-joined: {1,2} and {3}
			// give "1,2|3".
			var data  = string.Join("|", this.DataSeries.Select(row => string.Join(",", row)));

			string chds;
			if (this.AutoScale)
			{
				// AutoScale sends the fixed chds value "a" and only the x,y axis list.
				chds = "a";
				target.Add("chxt", "x,y");
			}
			else
			{
				// Each series gets a range from 0 to its own largest value: {1,5} and {2,9} give
				// "0,5,0,9".
				chds = string.Join(",", this.DataSeries.Select(row => string.Format("0,{0}", row.Max())));

				if (this.DataSeries.Count >= 2)
				{
					target.Add("chxt", "x,y,t");

					// The second series' maximum comes first and the first series' second: maxima
					// 5 and 9 for series 0 and 1 give "0,0,9|2,0,5". Series after the second are
					// not used here.
					var chxr = string.Format("0,0,{0}|2,0,{1}", this.DataSeries[1].Max(), this.DataSeries[0].Max());
					target.Add("chxr", chxr);
				}
				else
				{
					target.Add("chxt", "x,y");
				}
			}

			target.Add("chds", chds);

			// Labels go on axis 1 with a trailing pipe; ChartSimpleData writes the same key
			// without one.
			target.Add("chxl", $"1:|{xAxis}|");

			target.Add("chd", $"t:{data}");

			if (this.SeriesLegend?.Length > 0)
			{
				target.Add("chdl", string.Join("|", this.SeriesLegend));
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}

	public class ChartSimpleData<T> : Dictionary<string, T>, IChartData
	{
		public ChartSimpleData()
		{
		}

		public ChartSimpleData(IDictionary<string, T> dictionary) : base(dictionary)
		{
		}

		public int MaxCount => this.Count;

		public void Setup(NameValueCollection target)
		{
			// Keys are reversed for labels but values keep dictionary order: {a:1, b:2} gives
			// labels "b|a" and data "1,2".
			var xAxis = string.Join("|", this.Keys.Reverse());
			var data  = string.Join(",", this.Values);

			target.Add("chds", "a");
			target.Add("chxl", $"1:|{xAxis}");
			target.Add("chd",  $"t:{data}");
			target.Add("chxt", "x,y");
		}
	}
}
