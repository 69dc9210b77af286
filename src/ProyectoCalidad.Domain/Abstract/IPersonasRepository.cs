/*
 * Contract for Personas records that also exposes guides and Identity roles as queryables, with
 * save and deactivate calls taking no userId.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IPersonasRepository
    {
        IQueryable<Personas> Personas { get; }
        IQueryable<Guia> Guia { get; }
        IQueryable<ApplicationRole> Roles { get; }
        void GuardarPersona(Personas persona);
        void InactivarPersona(int personaId);
    }
}
