/*
 * Reads TipoDocumento rows and saves or deactivates them through an EFDbContext created with each
 * repository instance. GuardarTipoDocumento adds the row when TipoDocumentoID is 0 or not found,
 * and otherwise overwrites the stored values. InactivarTipoDocumento only sets Estado to false.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFTipoDocumentoRepository : ITipoDocumentoRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<TipoDocumento> TipoDocumento => context.TipoDocumento;

        public void GuardarTipoDocumento(TipoDocumento tipoDocumento)
        {
            TipoDocumento dbEntry = tipoDocumento.TipoDocumentoID == 0 ? null : context.TipoDocumento.Find(tipoDocumento.TipoDocumentoID);
            if (dbEntry == null) context.TipoDocumento.Add(tipoDocumento);
            else context.Entry(dbEntry).CurrentValues.SetValues(tipoDocumento);
            context.SaveChanges();
        }

        public void InactivarTipoDocumento(int tipoDocumentoId)
        {
            // Find returns null for an unknown ID, and then nothing is written.
            TipoDocumento dbEntry = context.TipoDocumento.Find(tipoDocumentoId);
            if (dbEntry != null)
            {
                dbEntry.Estado = false;
                context.SaveChanges();
            }
        }
    }
}
