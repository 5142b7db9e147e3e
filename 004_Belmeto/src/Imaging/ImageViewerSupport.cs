namespace Belmeto.Imaging {
}
