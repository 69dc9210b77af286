/*
 * Manages documents submitted by applicants, alongside deferred queries over document types,
 * applicant institutions and prizes from the same context. Saving inserts or updates by key, and
 * deactivation clears Estado instead of deleting the row.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFPostulanteDocumentosRepository : IPostulanteDocumentosRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<PostulanteDocumentos> PostulanteDocumentos => context.PostulanteDocumentos;

        public IQueryable<TipoDocumento> TipoDocumento => context.TipoDocumento;

        public IQueryable<InstitucionPostulante> Postulantes => context.InstitucionPostulante;

        public IQueryable<Premio> Premio => context.Premio;

        public void GuardarPostulanteDocumento(PostulanteDocumentos documento)
        {
            // ID 0 or an unknown ID inserts the document; otherwise its scalar values overwrite
            // the tracked row, and one SaveChanges writes the result.
            PostulanteDocumentos dbEntry = documento.PostulanteDocumentoID == 0 ? null : context.PostulanteDocumentos.Find(documento.PostulanteDocumentoID);
            if (dbEntry == null) context.PostulanteDocumentos.Add(documento);
            else context.Entry(dbEntry).CurrentValues.SetValues(documento);
            context.SaveChanges();
        }

        /// <summary>
        /// Unknown IDs are ignored, with no save and no exception.
        /// </summary>
        public void InactivarPostulanteDocumento(int postulanteDocumentoId)
        {
            PostulanteDocumentos dbEntry = context.PostulanteDocumentos.Find(postulanteDocumentoId);
            if (dbEntry != null)
            {
                dbEntry.Estado = false;
                context.SaveChanges();
            }
        }
    }
}
