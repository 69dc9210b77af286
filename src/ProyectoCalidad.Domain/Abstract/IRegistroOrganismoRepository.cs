/*
 * Contract for RegistroOrganismo records: query, lookup by id, save, and a state change taking the
 * new estado string and a userId. It extends IDisposable.
 */
using System;
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IRegistroOrganismoRepository : IDisposable
    {
        IQueryable<RegistroOrganismo> RegistroOrganismoLista { get; }
        RegistroOrganismo GetRegistroOrganismoById(int id);
        void GuardarRegistroOrganismo(RegistroOrganismo registro);
        void CambiarEstadoOrganismo(int registroOrganismoId, string estado, string userId);
    }
}
