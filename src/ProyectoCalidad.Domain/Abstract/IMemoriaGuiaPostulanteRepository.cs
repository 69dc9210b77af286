/*
 * Contract for MemoriaGuiaPostulante records: a queryable set and lookup of one by applicant
 * institution id.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IMemoriaGuiaPostulanteRepository
    {
        IQueryable<MemoriaGuiaPostulante> Memorias { get; }
        MemoriaGuiaPostulante GetMemoriaByPostulanteId(int institucionPostulanteId);
    }
}
