using System.Collections.Specialized;

namespace Belmeto.Data.Charts {

    /// <summary>
    /// Chart data provider base
    /// </summary>
    public interface IChartData {

        /// <summary>
        /// Max entries contained inside <see cref="IChartDataSeries"/>
        /// </summary>
        int MaxCount { get; }

        /// <summary>
        /// Extra settings to use to define target image
        /// </summary>
        /// <param name="target"></param>
        void Setup(NameValueCollection target);
    }
}
