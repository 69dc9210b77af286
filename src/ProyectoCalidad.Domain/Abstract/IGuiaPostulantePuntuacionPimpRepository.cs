/*
 * Contract for GuiaPostulantePuntuacionPimp scores, with members named for Jurado use: query,
 * lookup by id, and save with a userId.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IGuiaPostulantePuntuacionPimpRepository
    {
        IQueryable<GuiaPostulantePuntuacionPimp> JuradoPimpPuntuaciones { get; }
        GuiaPostulantePuntuacionPimp GetJuradoPimpPuntuacionById(int id);
        void GuardarJuradoPimpPuntuacion(GuiaPostulantePuntuacionPimp puntuacion, string userId);
    }
}
