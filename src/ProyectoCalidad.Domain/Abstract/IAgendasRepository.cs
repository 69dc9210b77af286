/*
 * Contract for agenda access: a queryable set, lookup by id, and save and deactivate calls that
 * both take a userId.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IAgendasRepository
    {
        IQueryable<Agendas> Agendas { get; }
        Agendas GetAgendaById(int agendaId);
        void GuardarAgenda(Agendas agenda, string userId);
        void InactivarAgendas(int agendaId, string userId);
    }
}
