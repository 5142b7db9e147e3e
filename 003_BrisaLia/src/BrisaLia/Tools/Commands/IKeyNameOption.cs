/*
 * Lets commands expose a crypto key name and a PEM file path.
 */
namespace BrisaLia.Tools.Commands
{
    interface IKeyNameOption
    {
        #region Public Properties

        string KeyName { get; set; }

        string KeyPath { get; set; }

        #endregion
    }
}
