/*
 * Declares an empty repository contract with no members to implement.
 */
namespace ProyectoCalidad.Domain.Abstract
{
    public interface ICalendarioRepository
    {
    }
}
