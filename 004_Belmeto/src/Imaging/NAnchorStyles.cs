using System;

namespace Belmeto.Imaging {

    /// <summary>
    /// Specifies the edges of its owner to which an element is anchored
    /// </summary>
    [Flags]
    public enum NAnchorStyles {

        /// <summary>
        /// The control's bottom edge is anchored to the bottom edge of its owner;
        /// </summary>
        Bottom = 8,

        /// <summary>
        /// The control's left edge is anchored to the left edge of its owner; 
        /// </summary>
        Left = 1,

        /// <summary>
        /// The control is docked to no edge of its owner;
        /// </summary>
        None = 0,

        /// <summary>
        /// The control's right edge is anchored to the right edge of its owner;
        /// </summary>
        Right = 2,

        /// <summary>
        /// The control's top edge is anchored to the top edge of its owner.
        /// </summary>
        Top = 4
    }
}
