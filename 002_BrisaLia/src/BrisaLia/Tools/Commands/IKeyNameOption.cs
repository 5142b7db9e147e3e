/*
 * Key name and PEM path pair that BaseConfig fills and validates.
 */
namespace BrisaLia.Tools.Commands
{
    internal interface IKeyNameOption
    {
        string KeyName{ get; set; }

        string KeyPath{ get; set; }
    }
}
