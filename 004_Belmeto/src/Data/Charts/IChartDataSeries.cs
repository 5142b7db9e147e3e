namespace Belmeto.Data.Charts {

    /// <summary>
    /// Chart series data provider
    /// </summary>
    public interface IChartDataSeries {

        /// <summary>
        /// Entries count
        /// </summary>
        int SeriesCount { get; }
    }
}
