// Stand-in for the viewer's page renderer, which draws the page parts that the layout hands back.
// The renderer is not part of this library: this empty class only lets the layouts' renderer
// fields compile. Nothing here draws.
namespace ceTe.DynamicPDF.Viewer {

    internal class PageRenderer {
    }
}
