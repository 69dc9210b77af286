/*
 * Contract for applicant institutions: queries over institutions, awards and guides, and lookup by
 * id. It also provides a query for the last three awards by siglas, a per-criterion progress
 * calculation from criteria and guide answers, synchronous and asynchronous saves, and a state
 * change taking an estado string and a userId.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IInstitucionPostulanteRepository
    {
        IQueryable<InstitucionPostulante> InstitucionPostulantes { get; }
        IQueryable<Premio> Premios { get; }
        IQueryable<Guia> Guia { get; }
        InstitucionPostulante GetInstitucionPostulanteById(int id);
        IQueryable<InstitucionPostulante> InstitucionPostulantesUltimosTresPremios(string siglas);
        List<ProgresBar> ProgressBar(List<Criterio> criterios, List<GuiaPostulantes> guiaPostulantes);
        void GuardarInstitucionPostulante(InstitucionPostulante institucionPostulante);
        Task SaveOneAsync(InstitucionPostulante institucionPostulante);
        void CambiarEstado(int institucionPostulanteId, string estado, string userId);
    }

    /// <summary>
    /// One progress row returned by ProgressBar: a Criterio label with its porcentaje held as a
    /// float.
    /// </summary>
    public class ProgresBar
    {
        public string Criterio { get; set; }
        public float porcentaje { get; set; }
    }
}
