using System.Collections.Generic;

namespace Belmeto.Diagnostics {

    /// <summary>
    /// Interface for a reporter back-end class that exposes performance reporting functionality
    /// </summary>
    public interface IPerformanceCountDisplayer {

        /// <summary>
        /// Show a collection of <see cref="PerformanceCounter"/>
        /// </summary>
        /// <param name="items"><see cref="Dictionary{T, T}"/> a collection to show</param>
        void Show(Dictionary<string, PerformanceCounter> items);
    }
}
