/*
 * Declares an empty internal EventArgs subclass that carries no data.
 */
using System;

namespace ceTe.DynamicPDF.Viewer {

    internal class ViewChangedEventArgs : EventArgs {
    }
}
