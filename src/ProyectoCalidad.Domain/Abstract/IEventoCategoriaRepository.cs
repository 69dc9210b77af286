/*
 * Contract for event categories: a queryable set and a save call, with no deactivation operation.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IEventoCategoriaRepository
    {
        IQueryable<EventoCategoria> Categorias { get; }
        void GuardarCategoria(EventoCategoria categoria);
    }
}
