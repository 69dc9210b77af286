/*
 * Repository contract that declares no members.
 */
namespace ProyectoCalidad.Domain.Abstract
{
    public interface IPremioPersonasRepository
    {
    }
}
