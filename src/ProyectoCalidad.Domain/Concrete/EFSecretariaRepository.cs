/*
 * Exposes Secretaria rows as a deferred query and finds the first row whose UsuarioID matches,
 * returning null when none does.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFSecretariaRepository : ISecretariaRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Secretaria> Secretarias => context.Secretaria;

        public Secretaria GetSecretariaByUsuarioId(string usuarioId) => context.Secretaria.FirstOrDefault(s => s.UsuarioID == usuarioId);
    }
}
