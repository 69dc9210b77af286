/*
 * Stores event categories through a per-instance context, exposing them as a deferred query and
 * saving each one by insert or update.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFEventoCategoriaRepository : IEventoCategoriaRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<EventoCategoria> Categorias => context.EventoCategoria;

        public void GuardarCategoria(EventoCategoria categoria)
        {
            // SetValues copies only scalar values onto the tracked row; related navigation
            // entities on the argument are not attached.
            EventoCategoria dbEntry = categoria.EventoCategoriaID == 0 ? null : context.EventoCategoria.Find(categoria.EventoCategoriaID);
            if (dbEntry == null) context.EventoCategoria.Add(categoria);
            else context.Entry(dbEntry).CurrentValues.SetValues(categoria);
            context.SaveChanges();
        }
    }
}
