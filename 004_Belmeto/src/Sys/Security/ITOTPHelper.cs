using System.Diagnostics.CodeAnalysis;
using System.Drawing.Imaging;

namespace Belmeto.Sys.Security {
    /// <summary>
    /// Behavior of TOTPHelper UI during check operation
    /// </summary>
    public enum TOTPUIMode {

        /// <summary>
        /// The helper uses the default behavior that affect CheckAllowed and IsAllowed.
        /// In doubt uses None.
        /// </summary>
        Auto = 0,

        /// <summary>
        /// This state forces the helper into Forced UI mode.
        /// </summary>
        Forced = 1,

        /// <summary>
        /// This state forces the helper into not UI mode, in particular
        /// it suppress the auto-configuration
        /// </summary>
        None = 2
    }

    /// <summary>
    /// Interface exposed by TOTPHelper
    /// </summary>
    public interface ITOTPHelper
    {
        /// <summary>
        /// Check if caller can continue to proceed to authorized functionality by user interaction.
        /// Involves user interaction callback.
        /// </summary>
        /// <returns></returns>
        bool CheckAllowed();

        /// <summary>
        /// Check if caller can continue to proceed to authorized functionality by user interaction.
        /// </summary>
        /// <param name="ui"></param>
        /// <returns></returns>
        bool CheckAllowed(TOTPUIMode ui);

        /// <summary>
        /// Check if the code is valid according to algorithm
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        bool CheckValid(string code);

        /// <summary>
        /// Check if caller can continue to proceed to authorized functionality
        /// (Without auto-configuration)
        /// </summary>
        /// <returns></returns>
        bool IsAllowed();
    }
}
