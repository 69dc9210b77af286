/*
 * Contract for PostulantesAgenda links that also exposes agendas and applicant institutions as
 * queryables. Its save and deactivate calls take no userId.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IPostulanteAgendaRepository
    {
        IQueryable<PostulantesAgenda> PostulantesAgenda { get; }
        IQueryable<Agendas> Agendas { get; }
        IQueryable<InstitucionPostulante> Postulantes { get; }
        void GuardarPostulantesAgenda(PostulantesAgenda postulanteAgenda);
        void InactivarPostulantesAgenda(int postulanteAgendaId);
    }
}
