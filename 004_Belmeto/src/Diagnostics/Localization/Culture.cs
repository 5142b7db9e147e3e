namespace Belmeto.Diagnostics.Localization {
}
