/*
 * Reads and saves jury members through a context owned by this instance.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFJuradoRepository : IJuradoRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Jurado> Jurado => context.Jurado;

        public Jurado GetJuradoById(int juradoId) => context.Jurado.Find(juradoId);

        /// <summary>
        /// Matches only active members (Estado true) of this user; when several are active, which
        /// one comes back is not fixed because no order is given.
        /// </summary>
        public Jurado GetJuradoByUsuarioId(string usuarioId) => context.Jurado.FirstOrDefault(j => j.UsuarioId == usuarioId && j.Estado);

        public void GuardarJurado(Jurado jurado)
        {
            Jurado dbEntry = jurado.JuradoID == 0 ? null : context.Jurado.Find(jurado.JuradoID);
            if (dbEntry == null) context.Jurado.Add(jurado);
            else context.Entry(dbEntry).CurrentValues.SetValues(jurado);
            context.SaveChanges();
        }
    }
}
