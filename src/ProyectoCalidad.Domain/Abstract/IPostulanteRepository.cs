/*
 * Contract for Postulante records: a queryable set, a listing by nullable award id and institution
 * id, and an asynchronous single save.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IPostulanteRepository
    {
        IQueryable<Postulante> Postulantes { get; }
        IEnumerable<Postulante> PostulantesByPremioIdAndInstitucionId(int? premioId, int institucionId);
        Task SaveOneAsync(Postulante postulante);
    }
}
