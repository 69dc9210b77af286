/*
 * Contract for Jurado records: query, lookup by numeric id or by Identity user id string, and
 * save.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IJuradoRepository
    {
        IQueryable<Jurado> Jurado { get; }
        Jurado GetJuradoById(int juradoId);
        Jurado GetJuradoByUsuarioId(string usuarioId);
        void GuardarJurado(Jurado jurado);
    }
}
