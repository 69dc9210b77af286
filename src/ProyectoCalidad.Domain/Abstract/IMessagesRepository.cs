/*
 * Repository contract with no members declared; implementers provide nothing.
 */
namespace ProyectoCalidad.Domain.Abstract
{
    public interface IMessagesRepository
    {
    }
}
