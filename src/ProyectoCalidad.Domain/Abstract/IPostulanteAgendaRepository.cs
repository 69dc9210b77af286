using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IPostulanteAgendaRepository
    {
        IQueryable<PostulantesAgenda> PostulantesAgenda { get; }
        IQueryable<Agendas> Agendas { get; }
        IQueryable<InstitucionPostulante> Postulantes { get; }
        void InactivarPostulantesAgenda(int postulanteAgendaId);
    }
}
