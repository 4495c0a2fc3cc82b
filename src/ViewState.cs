/*
 * Declares an empty internal class in the viewer namespace, with no members.
 */
namespace ceTe.DynamicPDF.Viewer {

    internal class ViewState {
    }
}
