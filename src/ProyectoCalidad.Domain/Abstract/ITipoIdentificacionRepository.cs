/*
 * Repository contract with no members for implementers to supply.
 */
namespace ProyectoCalidad.Domain.Abstract
{
    public interface ITipoIdentificacionRepository
    {
    }
}
