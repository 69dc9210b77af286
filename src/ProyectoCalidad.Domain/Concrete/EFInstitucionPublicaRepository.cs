/*
 * Reads and saves public bodies (Organismo rows); the context belongs to this instance, so Find
 * reuses entities it has already loaded.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFInstitucionPublicaRepository : IInstitucionPublicaRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Organismo> Instituciones => context.Organismo;

        public Organismo GetInstitucionById(int id) => context.Organismo.Find(id);

        public void GuardarInstitucionPublica(Organismo organismo)
        {
            // A nonzero OrganismoID with no stored row is inserted, not rejected.
            Organismo dbEntry = organismo.OrganismoID == 0 ? null : context.Organismo.Find(organismo.OrganismoID);
            if (dbEntry == null) context.Organismo.Add(organismo);
            else context.Entry(dbEntry).CurrentValues.SetValues(organismo);
            context.SaveChanges();
        }
    }
}
