/*
 * Repository contract with no members; implementing it requires nothing.
 */
namespace ProyectoCalidad.Domain.Abstract
{
    public interface IInstitucionPostulante_EquipoEvaluadorRepository
    {
    }
}
