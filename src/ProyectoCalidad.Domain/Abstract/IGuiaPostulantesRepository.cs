/*
 * Contract for GuiaPostulantes records that also exposes guides, awards, examples, evaluator teams
 * and PremioPersonas as queryables. Only GuiaPostulantes has a save call, and it takes a userId.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IGuiaPostulantesRepository
    {
        IQueryable<GuiaPostulantes> GuiaPostulantes { get; }
        IQueryable<Guia> Guia { get; }
        IQueryable<Premio> Premio { get; }
        IQueryable<Ejemplo> Ejemplos { get; }
        IQueryable<EquipoEvaluador> EquipoEvaluador { get; }
        IQueryable<PremioPersonas> PremioPersonas { get; }
        void GuardarGuiaPostulante(GuiaPostulantes guiaPostulante, string userId);
    }
}
