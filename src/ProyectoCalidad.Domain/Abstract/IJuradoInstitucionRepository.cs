/*
 * Contract for JuradoInstitucion records: a queryable set and a listing by applicant institution
 * id. Its save also takes a table name and an id field name besides the userId.
 */
using System.Collections.Generic;
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IJuradoInstitucionRepository
    {
        IQueryable<JuradoInstitucion> JuradoInstitucion { get; }
        IEnumerable<JuradoInstitucion> GetJuradoInstitucionByInstitucionId(int institucionPostulanteId);
        void GuardarEquipoJuradoLogger(JuradoInstitucion juradoInstitucion, string userId, string tabla, string campoId);
    }
}
