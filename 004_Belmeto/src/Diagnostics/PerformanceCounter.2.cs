namespace Belmeto.Diagnostics {
}
