/// <summary>
/// A small marker class holding two internal version-string constants.
/// </summary>
internal class ProcessedByFody
{
    internal const string FodyVersion = "2.1.2";
    internal const string Costura = "1.6.2.0";
}
