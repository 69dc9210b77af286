/*
 * Repository contract that declares no members at all.
 */
namespace ProyectoCalidad.Domain.Abstract
{
    public interface IGuiaPostulantesBkRepository
    {
    }
}
