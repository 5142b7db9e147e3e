namespace Belmeto.Data.Charts {

    /// <summary>
    /// Bar chart layout type
    /// </summary>
    public enum GoogleBarChartType {

        /// <summary>
        /// Bars are grouped side by side
        /// </summary>
        Grouped = 0,

        /// <summary>
        /// Bars are stacked
        /// </summary>
        Stacked = 1,

        /// <summary>
        /// Bars are overlapped
        /// </summary>
        Overlapped = 2
    }
}
