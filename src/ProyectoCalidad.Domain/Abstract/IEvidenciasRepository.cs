/*
 * Read contract for Evidencia records: a queryable set plus lookup of one record by id.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IEvidenciasRepository
    {
        IQueryable<Evidencia> Evidencias { get; }
        Evidencia GetEvidenciaById(int evidenciaId);
    }
}
