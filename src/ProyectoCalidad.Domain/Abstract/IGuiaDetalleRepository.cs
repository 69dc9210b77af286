/*
 * Declares an empty repository contract; implementers have nothing to provide.
 */
namespace ProyectoCalidad.Domain.Abstract
{
    public interface IGuiaDetalleRepository
    {
    }
}
